/*
 * Places a Piece on the grid. Enumerate turns each block's location within the piece into a board
 * location by adding the piece's Location; a block at (1,2) in a piece at (4,0) gives (5,2).
 * PieceClone clones the Piece itself, so the copy can change without touching the original.
 */
using System.Collections.Generic;
using System.Linq;
using Quaronix.Flex.Extensions;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex
{
    public class PositionedPiece
        : PositionedItem<Piece>, IEnumeratable<PositionedItem<Block>>
    {
        public PositionedPiece(Point location, Piece piece)
            : base(location, piece)
        {
        }

        /// <summary>
        /// Passes a null Piece and the default Point (0,0).
        /// </summary>
        [System.Obsolete("Needed, because it's used for serialization, but the Flex code shouldn't ever use it.")]
        // ReSharper disable once UnusedMember.Global
        public PositionedPiece()
            : base(default(Point), null) { }

        public IEnumerable<PositionedItem<Block>> Enumerate()
        {
            return Item
                .Enumerate()
                .Select(positionedBlock =>
                            new PositionedItem<Block>(Math.Add(positionedBlock.Location, Location), positionedBlock.Item));
        }

        /// <summary>
        /// Unlike ShallowClone, this gives the copy its own Piece through Item.Clone.
        /// </summary>
        internal PositionedPiece PieceClone()
        {
            return new PositionedPiece(Location, Item.Clone());
        }

        // These aren't used directly by the Flex library,
        // but simply helpers for consumers, to make move
        // calculations easier for them.
        public List<PositionedPiece> BlockingPieces { get; set; }
        public bool DoesWallBlock { get; set; }
        public bool IsDestroyed { get; set; }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quaronix.Flex
{
	/// <summary>
	/// Game piece as a set of blocks with positions; subclasses supply drawing, rotation, flipping,
	/// splitting and value equality.
	/// </summary>
	public abstract class Piece : IEnumeratable<PositionedItem<Block>>, IEquatable<Piece>
	{
		public abstract void Draw(SpriteBatch batch, Point gridPoint, Board board, bool shade = false);
        public abstract void Rotate(GameAction button);
        public abstract void Flip();
        public abstract Int32 Id { get; }
        public abstract bool RemoveBlock(Point blockLocation);
        /// <summary>
        /// Returns the pieces left after blocks are removed, since a piece can break into parts
        /// that are no longer connected.
        /// </summary>
        public abstract IEnumerable<Piece> CleanAndSplit();
        public abstract Piece Clone();
        public abstract Rectangle GetBoundaries();
        public abstract void SetRotationPosition(Vector2 customRotationPosition);
        public abstract bool Equals(Piece other);  // have to implement this so we don't do reference comparisons.  We want to know if the pieces are actually equal.
        public abstract IEnumerable<PositionedItem<Block>> Enumerate();
	}
}

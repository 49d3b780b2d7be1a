using System;
using System.Collections.Generic;
using System.Linq;
using Quaronix.Flex.GameModes;

namespace Quaronix.Flex
{
    /// <summary>
    /// Manages all the pieces that will come in the future of a game.
    /// </summary>
    /// <remarks>
    /// This is supposed to be thought of as roughly similar to an actual
    /// stack. (anchor)^
    /// Piece 1
    /// Piece 2, Piece 3
    /// ===================
    /// In this example:
    /// - Piece 1 can't be pulled out of the stack unless Pieces to Store > 0
    /// - Piece 2 will be the piece that is pulled out, except when Piece 1 is
    ///     is put into play. In that case, Piece 2 moves up to take Piece 1's
    ///     original place.
    /// </remarks>
    public class FuturePieceManager
    {
        /// <summary>
        /// Shared with the caller, not copied, so later changes to these settings, such as
        /// DropPieces, affect HasPieces and FillQueue.
        /// </summary>
        internal GameSettings settings;

        /// <summary>
        /// When the List<Piece> piecesToPreview is empty, this is what we use to create new pieces.
        /// </summary>
        OminoGenerator generator;
        /// <summary>
        /// This is the pieces that will play in the future.
        /// </summary>
        List<Piece> upcoming;
        /// <summary>
        /// These are the pieces we have stored away.
        /// </summary>
        List<Piece> stored;

        /// <summary>
        /// This is the piece that was most recently taken out of the storage pit.
        /// </summary>
        Piece lastStored;

        /// <summary>
        /// Number of pieces kept ready. This is PiecesToPreview, or 1 when that is 0 but a board
        /// feature needs to look one piece ahead.
        /// </summary>
        int queueSize;

        /// <summary>
        /// This will be used in coding demos.
        /// These are going to be the pieces used first (probably the only pieces used).
        /// Presumably in the order presented.
        /// </summary>
        Queue<Piece> fixedPiecesToDropFirst = null;

        /// <summary>
        /// Counts pieces handed out by Next; with MaximumDropPieces it caps the total number of
        /// pieces.
        /// </summary>
        public int PiecesGiven { get; private set; }

        /// <summary>
        /// Is the same as calling the other constructor, but suplying me with pieces in a specific order to add.
        /// </summary>
        /// <param name="initialPieces"></param>
        public FuturePieceManager(GameSettings settings, ContentLoader content, params Piece[] initialPieces) : this(settings, content)
        {
            // Runs after the other constructor has already filled the queue, so the pieces queued
            // there go behind these fixed pieces and the queue is filled again.
            this.fixedPiecesToDropFirst = new Queue<Piece>(initialPieces.Concat(this.upcoming));
            this.upcoming.Clear();
            this.FillQueue();
        }

        /// <summary>
        /// Cleared by StopSendingRandomPieces; after that, only pieces the generator has in a fixed
        /// order or the fixed queue are handed out.
        /// </summary>
        private bool shouldSendMoreRandomPieces = true;

        /// <summary>
        /// Make a new 'infinite' code of pieces
        /// </summary>
        public FuturePieceManager(GameSettings settings, ContentLoader content)
        {
            this.settings = settings;
            this.generator = new OminoGenerator(settings, content);
            this.upcoming = new List<Piece>(settings.PiecesToPreview);
            this.stored = new List<Piece>(settings.PiecesToStore);
            queueSize = settings.PiecesToPreview;
            PiecesGiven = 0;
            if (queueSize == 0)
            {
                if (settings.ShowNextPieceOnBoard || settings.AllowSlide || settings.PreRotate)
                {
                    queueSize = 1;
                }
            }

            // Fills the upcoming list right away, so previews exist before the first call to Next.
            this.FillQueue();
        }

        /// <summary>
        /// Tops the list up to queueSize, but stops once queued plus given pieces reach
        /// MaximumDropPieces. For example, with a maximum of 5 and 4 given, at most 1 more is
        /// queued.
        /// </summary>
        private void FillQueue()
        {
            while (this.upcoming.Count < this.queueSize)
            {
                if (this.settings.MaximumDropPieces != 0)
                {
                    if (this.upcoming.Count + this.PiecesGiven >= this.settings.MaximumDropPieces)
                    {
                        break;
                    }
                }
                // GenerateNewPiece can return null once random pieces are stopped, so the list may
                // hold nulls.
                upcoming.Add(this.GenerateNewPiece());
            }
        }

        /// <summary>
        /// Fixed pieces come first. When there are none, the generator is used, but only while
        /// random pieces are allowed or it still has pieces in a fixed order. Otherwise the result
        /// is null.
        /// </summary>
        private Piece GenerateNewPiece()
        {
            Piece newPiece = null;
            if (null != fixedPiecesToDropFirst)
            {
                if (fixedPiecesToDropFirst.Count > 0)
                {
                    newPiece = fixedPiecesToDropFirst.Dequeue();
                }
            }
            if (newPiece == null)
            {
                if (this.shouldSendMoreRandomPieces || this.generator.HasMoreNonRandomPieces())
                {
                    newPiece = this.generator.Next();
                }
            }
            if (newPiece != null)
            {
                if (this.settings.RandomFlipAndRotate)
                {
                    this.RandomFlipAndRotate(newPiece);
                }
            }
            return newPiece;
        }

        /// <summary>
        /// Returns null when no more pieces are allowed. Otherwise it takes the oldest queued
        /// piece, or makes a new one if the queue is empty, then refills the queue.
        /// </summary>
        public Piece Next()
        {
            if (!this.HasPieces())
            {
                return null;
            }
            Piece item;
            if (this.upcoming.Count > 0)
            {
                item = this.upcoming[0];
                this.upcoming.RemoveAt(0);
            }
            else
            {
                item = this.GenerateNewPiece();
            }
            // Counted before the limit check, so the piece that goes over the limit is still
            // counted.
            this.PiecesGiven++;

            // This means that we are out of pieces.
            if (this.settings.MaximumDropPieces != 0 && this.PiecesGiven > this.settings.MaximumDropPieces)
            {
                return null;
            }

            this.FillQueue();
            return item;
        }

        /// <summary>
        /// This will perform a random flip and rotation of the given piece.
        /// </summary>
        /// <param name="piece"></param>
        private void RandomFlipAndRotate(Piece piece)
        {
            // Turns the piece clockwise 0 to 3 times, then flips it half the time.
            var flip = Randomizer.Random(new bool[] { true, false });
            int i = Randomizer.Random(4);
            while (i-- != 0)
            {
                piece.Rotate(GameAction.Clockwise);
            }
            if (flip)
            {
                piece.Flip();
            }
        }

        /// <summary>
        /// Returns the stored Piece, at the given index.
        /// </summary>
        public Piece GetStoredPiece(int index)
        {
            return SafeGetAt(this.stored, index);
        }

        /// <summary>
        /// Returns the Previewed Piece at the given index.
        /// </summary>
        public Piece GetPreviewPiece(int index)
        {
            return SafeGetAt(this.upcoming, index);
        }

        /// <summary>
        /// An index at or past the end gives null instead of throwing; a negative index still
        /// throws.
        /// </summary>
        private Piece SafeGetAt(List<Piece> list, int index)
        {
            if (index < list.Count)
            {
                return list[index];
            }
            return null;
        }

        /// <summary>
        /// Replaces the piece at that slot; the index must be within the current list.
        /// </summary>
        public void SetPreviewPiece(int index, Piece item)
        {
            this.upcoming.RemoveAt(index);
            this.upcoming.Insert(index, item);
        }

        /// <summary>
        /// Swaps the piece in play with storage and returns the piece to play next.
        /// </summary>
        public Piece StorePiece(Piece pieceToStore)
        {
            // This is a test to ensure something doesn't recursively store around.
            if (pieceToStore != null && pieceToStore.Equals(this.lastStored))
            {
                return pieceToStore;
            }

            if (!this.HasPieces())
            {
                return pieceToStore;
            }

            // The first store has nothing to give back, so the next queued piece is played
            // instead.
            if (this.stored.Count == 0)
            {
                // We want the newest one, not the one we just put away, so it basically halts the rest of the game.
                if (null != pieceToStore)
                {
                    this.stored.Add(pieceToStore);
                    return this.Next();
                }
                else
                {
                    return null;
                }
            }

            // Storage works first in, first out: the oldest stored piece comes out and the new one
            // goes to the back.
            Piece temp = this.stored[0];
            this.stored.RemoveAt(0);
            this.stored.Add(pieceToStore);
            this.lastStored = temp;
            return temp;
        }

        private bool HasSpecifiedPiecesLeft()
        {
            return null != fixedPiecesToDropFirst && fixedPiecesToDropFirst.Count > 0 || this.generator.HasMoreNonRandomPieces();
        }

        /// <summary>
        /// Returns true if this class should be sending pieces.
        /// </summary>
        public bool HasPieces()
        {
            // All three must hold: dropping is on, the limit is not reached (0 means no limit),
            // and there is still a random or fixed-order source left.
            if (settings.DropPieces)
            {
                if (settings.MaximumDropPieces == 0 || settings.MaximumDropPieces > this.PiecesGiven)
                {
                    return shouldSendMoreRandomPieces || this.HasSpecifiedPiecesLeft();
                }
            }
            return false;
        }

        /// <summary>
        /// This will cause pieces to no longer be generated in the future.
        /// Under normal circumstances, these pieces are randomly generated, so nothing bad will happen.
        /// </summary>
        public void StopSendingRandomPieces()
        {
            // HasPieces turns false at once unless fixed pieces or a fixed order remain, so pieces
            // already in the upcoming list are not handed out either.
            this.shouldSendMoreRandomPieces = false;
        }
    }
}

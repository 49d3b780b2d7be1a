/*
 * Decides whether a positioned piece is held in place by a wall, either directly or through a
 * chain of pieces that block it, using a recursive depth-first search over the board's blockers.
 * Three caller-owned dictionaries serve as sets of keys: pieces known to be blocked, pieces known
 * not to be, and pieces on the current recursion path. A piece's blocker list and wall flag are
 * cached on the piece and recomputed only when absent or when a blocking piece has been destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex
{
    public class FallDependencyMath
    {
        public static bool CheckIfPieceBlockedByWall(
            PositionedPiece piece,
            Dictionary<PositionedPiece, Object> knownPiecesBlockedByWall,
            Dictionary<PositionedPiece, Object> knownPiecesNotBlockedByWall,
            Dictionary<PositionedPiece, Object> piecesInvestigating,
            Board board)
        {
            if (knownPiecesBlockedByWall.ContainsKey(piece))
            {
                return true;
            }
            if (knownPiecesNotBlockedByWall.ContainsKey(piece))
            {
                return false;
            }
            // A piece already on the path counts as unblocked here, so a cycle such as A blocked
            // by B blocked by A ends instead of recursing forever.
            if (piecesInvestigating.ContainsKey(piece))
            {
                return false;
            }

            if (piece.BlockingPieces == null || piece.BlockingPieces.Any(blockingPiece => blockingPiece.IsDestroyed))
            {
                List<IBlockingItem> allBlockers = board.CheckPreventingIfAdvanced(piece);
                piece.BlockingPieces = allBlockers.OfType<PositionedPiece>().ToList();
                piece.DoesWallBlock = allBlockers.OfType<BlockingWall>().Any();
            }
            
            if (piece.DoesWallBlock)
            {
                knownPiecesBlockedByWall.Add(piece, null);
                return true;
            }
            piecesInvestigating.Add(piece, null);
            if (piece.BlockingPieces != null && piece.BlockingPieces.Any(blockingPiece =>
                CheckIfPieceBlockedByWall(
                blockingPiece,
                knownPiecesBlockedByWall,
                knownPiecesNotBlockedByWall,
                piecesInvestigating,
                board)))
            {
                // A blocked result is cached at any depth, since it does not rest on pieces still
                // under investigation.
                knownPiecesBlockedByWall.Add(piece, null);
                piecesInvestigating.Remove(piece);
                return true;
            }
            // Results are written to the shared caches, so the same dictionaries must be reused
            // across one pass and cleared between passes. A false found inside the recursion may
            // rest on a piece still being checked, so only the outermost call caches it.
            if (piecesInvestigating.Count == 1)
            {
                knownPiecesNotBlockedByWall.Add(piece, null);
            }
            piecesInvestigating.Remove(piece);
            return false;
        }
    }

    public class BlockingWall : IBlockingItem
    {
        public GameAction Direction { get; set; }
    }
}

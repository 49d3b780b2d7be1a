/*
 * Finds groups of pieces whose chains of blockers never reach a wall facing Down. From each piece
 * it walks, depth first, every blocker reachable through piecesDependencies, and drops the group
 * as soon as a Down wall turns up; any other wall direction throws. The visited pieces, kept as
 * dictionary keys with null values, are returned once per starting piece, so the same group can
 * appear several times.
 */
using System;
using System.Collections.Generic;

namespace Quaronix.Flex
{
	public static class FallDependencyLoopChecker
	{
		private enum DependencyType
		{
			Floor,
			Self,
			OtherLoop
		}

		public static IEnumerable<Dictionary<PositionedPiece, object>> CheckForFallDependencyLoops(Dictionary<PositionedPiece, List<IBlockingItem>> piecesDependencies)
		{
			var loops = new List<Dictionary<PositionedPiece, object>>();
			foreach (var seed in piecesDependencies)
			{
				var loopEntries = new Dictionary<PositionedPiece, object>();
				var potentialBlockers = new Stack<IBlockingItem>();
				potentialBlockers.Push(seed.Key);
				bool isFallLoop = true;
				while (potentialBlockers.Count > 0)
				{
					var item = potentialBlockers.Pop();
					if (item is BlockingWall)
					{
						BlockingWall wall = (BlockingWall)item;
						if (wall.Direction == GameAction.Down)
						{
							isFallLoop = false;
							break;
						}
						else
						{
							throw new Exception("How did this happen?");
						}
					}
					PositionedPiece subPiece = item as PositionedPiece;
					// Checking the visited set keeps pieces that block each other from being
					// pushed forever, and every piece reached must be a key of piecesDependencies.
					if (!loopEntries.ContainsKey(subPiece))
					{
						loopEntries.Add(subPiece, null);
						foreach (var newItems in piecesDependencies[subPiece])
						{
							potentialBlockers.Push(newItems);
						}
					}
				}
				if (isFallLoop)
				{
					loops.Add(loopEntries);
				}
			}
			return loops;
		}
	}
}

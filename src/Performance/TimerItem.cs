/*
 * Identifies timed measurements: draw and update times, their worst values, and stages of piece
 * drawing.
 */
using Quaronix.Flex.GameModes;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex.Performance
{
	public enum TimerItem
	{
		Unknown,
		DrawTime,
		UpdateTime,
		WorstDrawTime,
		WorstUpdateTime,
		PieceDraw,
		WorstPieceDraw,
		CurrentPieceDrawBlocks,
		CurrentPieceDrawBetween,
		CurrentPieceDrawRotation,
	}
}

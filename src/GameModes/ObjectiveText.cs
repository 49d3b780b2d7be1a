/*
 * Builds two descriptions of the current rule set from GameSettings: full sentences shown when a
 * game starts, and a shorter form broken into short lines for the sidebar. Both describe how
 * pieces are cleared (from Complete and CompleteCount), how the game ends (from Stage) and an
 * optional limit on dropped pieces. The start text also describes automatic falling when High is
 * positive. An unrecognized Complete or Stage value produces placeholder text naming that value
 * instead of throwing.
 */
using System.Linq;
using System.Text;

namespace Quaronix.Flex.GameModes
{
	public static class ObjectiveText
	{
		public static string GetStartedText(GameSettings settings)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("For this game of Flex:");
			builder.AppendLine();
			builder.AppendLine("Pieces are removed:");
			// Plural wording is used for any CompleteCount other than 1, including 0. For example,
			// Lines with 2 gives "When 2 entire rows (adjacent) of the board are filled."
			bool multiple = settings.CompleteCount != 1;
			switch (settings.Complete)
			{
				case CompleteStyle.Nothing:
					builder.Append("Never");
					break;
				case CompleteStyle.Lines:
					builder.Append("When ");
					builder.Append(settings.CompleteCount);
					builder.Append(" entire row");
					if (multiple) { builder.Append("s (adjacent)"); }
					builder.Append(" of the board ");
					if (multiple) { builder.Append("are"); }
					else { builder.Append("is"); }
					builder.Append(" filled.");
					break;
				case CompleteStyle.Straight:
					builder.Append("Get ");
					builder.Append(settings.CompleteCount);
					builder.Append(" block");
					if (multiple) { builder.Append("s"); }
					builder.Append(" of the same color in a row.");
					break;
				case CompleteStyle.Squares:
					builder.Append("Make a square (with ");
					builder.Append(settings.CompleteCount);
					builder.Append(" block");
					if (multiple) { builder.Append("s"); }
					builder.Append(" on a side) of 1 color.");
					break;
				default:
					builder.AppendLine("No Goal Text Specified for");
					builder.Append(settings.Complete);
					break;
			}

			// The first AppendLine ends the goal sentence, and the second leaves a blank line
			// before the next heading.
			builder.AppendLine();
			builder.AppendLine();

			builder.AppendLine("The game ends:");
			switch (settings.Stage)
			{
				case StageType.Above:
					builder.Append("When a piece sticks above the staging line.");
					break;
				case StageType.Below:
					builder.Append("When a piece overlaps an existing piece.");
					break;
				default:
					builder.AppendLine("No Death Text specified for");
					builder.AppendLine(settings.Stage.ToString());
					break;
			}

			// Only a positive MaximumDropPieces adds this extra end condition. A value of 1 reads
			// "Or when 1 piece has dropped.", and 3 reads "Or when 3 pieces have dropped."
			if (settings.MaximumDropPieces > 0)
			{
				builder.AppendLine();
				builder.Append("Or when ");
				builder.Append(settings.MaximumDropPieces);
				builder.Append(" piece");
				if (settings.MaximumDropPieces != 1) { builder.Append("s have"); }
				else { builder.Append(" has"); }
				builder.Append(" dropped.");
			}

			if (settings.High > 0)
			{
				builder.AppendLine();
				builder.AppendLine();
				builder.Append("Pieces will fall automatically until they reach a height of ");
				builder.Append(settings.High);
				builder.AppendLine(" rows.");
				builder.Append("They cannot be manipulated by the player.");
			}

			return builder.ToString();
		}

		public static string GetSidebarText(GameSettings settings, FuturePieceManager manager)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("Completion:");
			bool multiple = settings.CompleteCount != 1;
			switch (settings.Complete)
			{
				case CompleteStyle.Nothing:
					// For the Nothing style nothing is appended, so the Completion heading is left
					// with no text beneath it.
					builder.Append("");
					break;
				case CompleteStyle.Lines:
					builder.Append("Complete ");
					builder.Append(settings.CompleteCount);
					// The embedded \r\n breaks split the text into short lines for the narrow
					// sidebar.
					builder.Append("\r\nentire row");
					if (multiple) { builder.Append("s"); }
					break;
				case CompleteStyle.Straight:
					builder.Append("Get ");
					builder.Append(settings.CompleteCount);
					builder.Append(" block");
					if (multiple) { builder.Append("s"); }
					builder.Append(" of\r\nthe same color in\r\na row.");
					break;
				case CompleteStyle.Squares:
					builder.Append("Make a square\r\n(with ");
					builder.Append(settings.CompleteCount);
					builder.Append(" block");
					if (multiple) { builder.Append("s"); }
					builder.Append(" on\r\na side) of 1 color.");
					break;
				default:
					builder.AppendLine("No Goal Text Specified for");
					builder.Append(settings.Complete);
					break;
			}

			builder.AppendLine();
			builder.AppendLine();

			builder.AppendLine("Game Ends:");
			switch (settings.Stage)
			{
				case StageType.Above:
					builder.Append("Piece sticks above \r\nthe staging line");
					break;
				case StageType.Below:
					builder.Append("Piece overlaps\r\nexisting piece");
					break;
				default:
					builder.AppendLine("No Death Text specified for");
					builder.AppendLine(settings.Stage.ToString());
					break;
			}

			if (settings.MaximumDropPieces > 0)
			{
				builder.AppendLine();
				builder.Append("or ");
				// The count shown is PiecesGiven minus one, floored at zero. For example, 5 pieces
				// given with a limit of 20 shows "or 4 / 20".
				builder.Append(manager.PiecesGiven == 0 ? 0 : manager.PiecesGiven - 1);
				builder.Append(" / ");
				builder.Append(settings.MaximumDropPieces);
				builder.AppendLine();
				builder.Append("pieces dropped");
			}

			return builder.ToString();
		}
	}
}

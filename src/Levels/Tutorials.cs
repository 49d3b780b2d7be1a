/*
 * Builds the menu of advanced tutorial boards. Each board is a preset GameSettings with a fixed
 * layout of start pieces, a small custom drop pool, a ten-second drop interval and an introductory
 * message. Menu first stores a new OminoGenerator in the static field, then reads the three
 * settings properties while it builds the menu items. Build relies on that generator, so the
 * properties must only be read after Menu has set it. Inside each property, template generators
 * are created with random flip and rotate turned off, every start piece is placed and oriented
 * through Build, and the drop pool is restricted through PiecesToUse and CustomDropPieces.
 */
using System;
using System.Linq;
using Quaronix.Flex.GameModes;
using Quaronix.Flex.Menu;
using Microsoft.Xna.Framework;

namespace Quaronix.Flex.Levels
{
    public class Tutorials
    {
        /// <summary>
        /// Shared by every helper that turns a template into a piece. It is replaced on each call
        /// to Menu, so it holds the settings and content of the latest call.
        /// </summary>
        private static OminoGenerator generator;

        /// <summary>
        /// Returns a single-section menu with one item per tutorial. Each item receives a
        /// GameSettings instance that is built fresh on this call.
        /// </summary>
        public static IMenu Menu(FlexGame game, GameSettings settings, ContentLoader contentLoader)
        {
            // Must run before the menu array below is built. The property reads inside the
            // SettingsMenuItem arguments call Build, and Build uses this generator.
            generator = new OminoGenerator(settings, contentLoader);

            // All three items share this category string, so the menu shows them under one
            // heading.
            var tutorialSection = "Advanced Feature Tutorials";
            var menu = new ManualMenu(new IMenuItem[]
                                          {
                                              new SettingsMenuItem(tutorialSection,
                                                                   "Custom Rotation Position",
                                                                   "This is a simple board to show how to "
                                                                   + "use the custom rotation position.",
                                                                   CustomRotationPositionSettings, game),
                                              new SettingsMenuItem(tutorialSection,
                                                                   "Fall Style - Pieces Fall",
                                                                   "This is a simple board to show how Fall Style - Pieces Fall works.",
                                                                   FallStylePiecesFallSettings, game),
                                              new SettingsMenuItem(tutorialSection,
                                                                   "Pre-manipulate pieces",
                                                                   "This is a simple board to show how pre-manipulation of pieces works.",
                                                                   PreManipulationSettings, game),
                                          });

            return menu;
        }

        /// <summary>
        /// Turns each positioned template into a positioned piece at the same location, building
        /// the piece through the shared generator.
        /// </summary>
        private static PositionedPiece[] SetupPieces(params PositionedItem<Template>[] positionedTemplates)
        {
            return positionedTemplates.Select(positionedTemplate =>
                                              new PositionedPiece(positionedTemplate.Location, generator.Build(positionedTemplate.Item))).ToArray();
        }

        /// <summary>
        /// Places every template at the fixed point (5, 15), then hands the result to the
        /// positioned overload.
        /// </summary>
        private static PositionedPiece[] SetupPieces(params Template[] templates)
        {
            return SetupPieces(
                templates.Select(template => new PositionedItem<Template>(new Point(5, 15), template)).ToArray()
                );
        }

        /// <summary>
        /// Places a freshly built piece at (x, y), applies the requested number of clockwise
        /// quarter turns, and then optionally mirrors it. A count of zero or less skips rotation
        /// entirely. For example, Build(0, 21, T, 3, false) yields a T tetromino turned clockwise
        /// three times at (0, 21).
        /// </summary>
        private static PositionedPiece Build(int x, int y, Template template, int clockwiseRotations, bool flip)
        {
            var piece = new PositionedPiece(new Point(x, y), generator.Build(template));
            for (var rotationIndex = 0; rotationIndex < clockwiseRotations; rotationIndex++)
            {
                piece.Item.Rotate(GameAction.Clockwise);
            }

            // Flipping happens after rotating. Because a mirror and a rotation do not commute,
            // swapping these two steps would change the final orientation of some pieces.
            if (flip)
            {
                piece.Item.Flip();
            }

            return piece;
        }

        /// <summary>
        /// Tutorial in which a single straight pentomino must clear five lines along a winding gap.
        /// The player does this by moving the rotation axis, as the message explains.
        /// </summary>
        private static GameSettings CustomRotationPositionSettings
        {
            get
            {
                var settings = new GameSettings();

                // This separate settings object only feeds the template generators below, with
                // random flip and rotate turned off. The game settings themselves do not set that
                // flag in this tutorial.
                var pieceSettings = new GameSettings {RandomFlipAndRotate = false};

                var pen = new OminoGenerator.Pentomino(pieceSettings);
                var tet = new OminoGenerator.Tetromino(pieceSettings);
                var tri = new OminoGenerator.Triomino(pieceSettings);
                var hex = new OminoGenerator.Hexomino(pieceSettings);

                // The ten-second drop interval matches the promise at the end of the start
                // message.
                settings.BaseDropSpeed = TimeSpan.FromSeconds(10);
                settings.BoardSize = new Point(10, 18);
                settings.Stage = StageType.Above;

                settings.EasySpin = true;
                settings.EasyMove = true;

                // The player gets exactly one piece, in line with the message's goal of five lines
                // with one piece.
                settings.MaximumDropPieces = 1;

                settings.StartedMessage = "In this tutorial, you will be expected to get 5 lines with one piece.\r\n\r\n"
                                          + "At first glance, that may seem quite impossible, since the only place that can occur\r\n"
                                          + "is around a serpentine path.\r\n\r\nThat's why you have custom rotation position.\r\n\r\n"
                                          + "When a piece is dropping, there will be a white dot on the piece. That signifies the\r\n"
                                          + "axis around which the piece will rotate.\r\n\r\nWhile knowing that piece of information can be helpful, you can use"
                                          + " the left analog\r\nstick ([LTHUMB]) to actually change the axis of rotation.\r\n\r\n"
                                          + "This will allow you to rotate the piece from various locations, which will allow you to"
                                          + "\r\nrotate the piece around the corners.\r\n\r\n"
                                          + "That may sound quite complicated, but you will have 10 seconds between each drop.";

                // Each entry gives x, y, template, clockwise turns and flip, in that order. The
                // positions and orientations together form the puzzle, so changing any one of them
                // can make the goal impossible.
                settings.StartPieces = new[]
                                           {
                                               Build(0, 21, tet["T Tetromino"], 3, false),
                                               Build(2, 21, pen["W Pentomino"], 0, false),
                                               Build(3, 20, tet["L Tetromino"], 0, true),
                                               Build(5, 22, pen["P Pentomino"], 2, true),
                                               Build(7, 21, pen["N Pentomino"], 2, true),
                                               Build(9, 19, hex["I Hexomino"], 0, false),
                                               Build(1, 19, pen["W Pentomino"], 0, true),
                                               Build(1, 18, tri["L Triomino"], 0, true),
                                               Build(3, 18, tri["L Triomino"], 0, false),
                                               Build(5, 18, pen["S Pentomino"], 0, false),
                                               Build(7, 18, tet["T Tetromino"], 1, false),
                                               Build(9, 15, tri["Straight Triomino"], 0, false),
                                               Build(5, 15, tet["Square Tetromino"], 0, false),
                                               Build(5, 14, pen["V Pentomino"], 1, false),
                                               Build(7, 13, pen["L Pentomino"], 1, true),
                                               Build(5, 12, tet["Z Skew Tetromino"], 0, true),
                                               Build(3, 13, pen["L Pentomino"], 2, true),
                                               Build(8, 11, pen["U Pentomino"], 0, false)
                                           };

                // Custom restricts the drop pool to the CustomDropPieces array set just below.
                settings.PiecesToUse = Pieces.Custom;

                // The only droppable piece here is the I Pentomino.
                settings.CustomDropPieces = new[]
                                                {
                                                    pen["I Pentomino"]
                                                };

                return settings;
            }
        }

        /// <summary>
        /// Tutorial in which one Z skew tetromino must clear four lines. It relies on blocks of the
        /// same piece sticking together and falling as a group after a line clears.
        /// </summary>
        public static GameSettings FallStylePiecesFallSettings
        {
            get
            {
                var settings = new GameSettings();

                // Template generators get their own settings with random flip and rotate off, so
                // only the turns and flips passed to Build shape the layout.
                var pieceSettings = new GameSettings {RandomFlipAndRotate = false};

                var mon = new OminoGenerator.Monomino(pieceSettings);
                var dom = new OminoGenerator.Domino(pieceSettings);
                var tri = new OminoGenerator.Triomino(pieceSettings);
                var tet = new OminoGenerator.Tetromino(pieceSettings);
                var pen = new OminoGenerator.Pentomino(pieceSettings);
                var hex = new OminoGenerator.Hexomino(pieceSettings);

                settings.BaseDropSpeed = TimeSpan.FromSeconds(10);
                // This board is 10 wide and 17 tall, one row shorter than the custom rotation
                // board.
                settings.BoardSize = new Point(10, 17);
                settings.Stage = StageType.Above;
                // Unlike the first tutorial, the game settings here also turn off random flip and
                // rotate.
                settings.RandomFlipAndRotate = false;

                settings.EasySpin = true;
                settings.EasyMove = true;

                // One drop piece, matching the message's goal of four lines with one piece.
                settings.MaximumDropPieces = 1;

                settings.StartedMessage = "In this tutorial, you will be expected to get 4 lines with one piece.\r\n\r\n"
                                          + "At first glance, that may seem quite impossible, since the piece can only exist on three lines.\r\n"
                                          + "\r\nThat's only if you don't consider how the pieces will fall after a line is cleared.\r\n\r\n"
                                          + "Blocks stick to other blocks in the same piece, until they have been removed by a completion of"
                                          + "\r\nsome sort.\r\n\r\n"
                                          + "You can tell which blocks are stuck to what other blocks by the white lines between the pieces."
                                          + "\r\n\r\n"
                                          + "That may sound quite complicated, but you will have 10 seconds between each drop.";

                // Same entry format as the other tutorials: x, y, template, clockwise turns, flip.
                // Most pieces are placed so that cleared rows leave connected blocks that can fall
                // further.
                settings.StartPieces = new[]
                                           {
                                               Build(8, 21, pen["P Pentomino"], 3, true),
                                               Build(6, 21, tet["Z Skew Tetromino"], 0, true),
                                               Build(3, 21, pen["U Pentomino"], 0, false),
                                               Build(0, 20, tri["L Triomino"], 1, false),
                                               Build(8, 17, tet["L Tetromino"], 0, true),
                                               Build(4, 19, pen["I Pentomino"], 1, false),
                                               Build(5, 15, tet["L Tetromino"], 2, false),
                                               Build(5, 17, dom["Domino"], 0, false),
                                               Build(3, 18, mon["Monomino"], 0, false),
                                               Build(1, 18, tet["T Tetromino"], 3, false),
                                               Build(0, 17, hex["Lower-case Y Hexomino"], 2, true),
                                               Build(4, 17, pen["L Pentomino"], 2, true),
                                               Build(2, 16, tri["L Triomino"], 3, false),
                                               Build(3, 15, dom["Domino"], 0, false),
                                               Build(5, 14, pen["S Pentomino"], 1, false),
                                               Build(1, 14, tet["Z Skew Tetromino"], 1, true),
                                               Build(2, 14, pen["F Pentomino"], 0, true)
                                           };

                settings.PiecesToUse = Pieces.Custom;

                // The single droppable piece is the Z Skew Tetromino, which sits on three rows.
                settings.CustomDropPieces = new[]
                                                {
                                                    tet["Z Skew Tetromino"]
                                                };

                return settings;
            }
        }

        /// <summary>
        /// Tutorial in which two pieces must clear five lines. The second piece can only be put in
        /// place by rotating and sliding it in the staging area before it drops.
        /// </summary>
        public static GameSettings PreManipulationSettings
        {
            get
            {
                var settings = new GameSettings();

                var pieceSettings = new GameSettings {RandomFlipAndRotate = false};

                var mon = new OminoGenerator.Monomino(pieceSettings);
                var dom = new OminoGenerator.Domino(pieceSettings);
                var tri = new OminoGenerator.Triomino(pieceSettings);
                var tet = new OminoGenerator.Tetromino(pieceSettings);
                var pen = new OminoGenerator.Pentomino(pieceSettings);
                var hex = new OminoGenerator.Hexomino(pieceSettings);
                var cus = new OminoGenerator.Custom(pieceSettings);

                settings.BaseDropSpeed = TimeSpan.FromSeconds(10);
                // Square 11 by 11 board, the only one of the three tutorials with an odd width.
                settings.BoardSize = new Point(11, 11);
                settings.Stage = StageType.Above;
                settings.EasySpin = true;
                settings.EasyMove = true;
                settings.RandomFlipAndRotate = false;

                // Two drop pieces, matching the message's goal of five lines with two pieces.
                settings.MaximumDropPieces = 2;

                settings.StartedMessage = "In this tutorial, you will be expected to get 5 lines with two pieces.\r\n\r\n"
                                          + "At first glance, that may seem quite impossible, since the second piece can't be moved over in time.\r\n\r\n"
                                          + "That's only if you don't consider the ability to pre-manipulate a piece.\r\n\r\n"
                                          + "Using the trigger buttons ([LTRIGGER][RTRIGGER]), pieces can be manipulated before they drop.\r\n"
                                          + "Holding the left or the right button will slide the piece to the left or the right, respectively, in the\r\n"
                                          + "staging area. Holding both simultaneously will allow you to pre-rotate the piece with the regular\r\n"
                                          + "rotation buttons.\r\n\r\n"
                                          + "To solve this puzzle you will need to pre-rotate the piece, then pre-slide it to the right.\r\n\r\n"
                                          + "That may sound quite complicated, but you will have 10 seconds between each drop.";

                // Same format as the other layouts: x, y, template, clockwise turns, flip.
                settings.StartPieces = new[]
                                           {
                                               Build(9, 15, pen["U Pentomino"], 0, false),
                                               Build(9, 13, pen["X Pentomino"], 0, false),
                                               Build(10, 11, tet["T Tetromino"], 1, false),
                                               Build(7, 14, pen["L Pentomino"], 2, true),
                                               Build(8, 11, tet["Z Skew Tetromino"], 0, true),
                                               Build(4, 13, pen["V Pentomino"], 2, false),
                                               Build(3, 15, pen["N Pentomino"], 1, true),
                                               Build(4, 13, pen["F Pentomino"], 1, false),
                                               Build(6, 11, pen["S Pentomino"], 0, false),
                                               Build(1, 14, pen["P Pentomino"], 2, true),
                                               Build(3, 11, pen["W Pentomino"], 0, false),
                                               Build(1, 10, tet["Square Tetromino"], 0, false),
                                               Build(2, 10, pen["Y Pentomino"], 1, true),
                                               Build(2, 7, tet["Straight Tetromino"], 1, false),
                                               Build(1, 5, tet["L Tetromino"], 0, false),
                                               Build(2, 6, tri["L Triomino"], 1, false),
                                               Build(4, 6, tri["Straight Triomino"], 0, false),
                                               Build(3, 4, dom["Domino"], 1, true)
                                           };


                // As in the other tutorials, Custom limits drops to the CustomDropPieces array
                // below.
                settings.PiecesToUse = Pieces.Custom;

                // This is the only tutorial that sets a next-piece pattern, which applies to the
                // two-entry drop list below.
                settings.NextPiece = PiecePattern.SequentialLoop;

                settings.CustomDropPieces = new[]
                                                {
                                                    mon["Monomino"],
                                                    cus["Horizontal I Pentomino"]
                                                };

                return settings;
            }
        }
    }
}

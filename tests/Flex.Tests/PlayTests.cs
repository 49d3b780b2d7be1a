/*
 * Plays short scripted games on the shared board and checks movement, turning, flipping, storing,
 * sliding, dropping, completions, losing and the screen each key leads to. Key presses go through
 * Press, which returns the resulting mode. Stick and trigger input is built by hand and passed to
 * Board.ProcessInputState. Small boards seeded with fixed pieces make each game end in a known
 * state, which PlayUntilEnded reaches. The tests then compare that state against the Landed cells
 * and the sidebar counters. Private board fields such as stagedPiece and sidebar are read by name
 * through Get, so their names must stay in step with Board.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quaronix.Flex.GameModes;
using Xunit;

namespace Quaronix.Flex.Tests
{
    public class PlayTests : GameTest
    {
        public PlayTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// A single L tetromino template from a generator built with default settings, shared by
        /// the tests that need a still piece to move.
        /// </summary>
        private static readonly Template LTetromino = new OminoGenerator.Tetromino(new GameSettings())["L Tetromino"];

        /// <summary>
        /// Sends a hand-built input state straight to the board, without keyboard timing or repeat
        /// delays.
        /// </summary>
        private void Act(Input.InputState state)
        {
            Board.ProcessInputState(state);
        }

        /// <summary>
        /// Wraps one trigger action and its amount into an otherwise empty input state. Amount 0
        /// releases the trigger.
        /// </summary>
        private Input.InputState Ray(GameActionRay ray, float amount)
        {
            return new Input.InputState { Rays = new[] { Tuple.Create(ray, amount) } };
        }

        private Input.InputState Stick(GameActionCartesian stick, Vector2 amount)
        {
            return new Input.InputState { Cartesians = new[] { Tuple.Create(stick, amount) } };
        }

        [Fact]
        public void ThePieceMovesTurnsFlipsStoresSlidesAndDrops()
        {
            Run(() =>
            {
                Play(Still(10, 18, LTetromino));
                // Lets 20 frames pass so a piece is active before its start position and cells are
                // recorded.
                Frame(20);
                Point start = ActivePiece.Location;
                string[] cells = Cells(new[] { ActivePiece });
                Press(Keys.Left);
                Assert.Equal(start.X - 1, ActivePiece.Location.X);
                Press(Keys.Right);
                Assert.Equal(start, ActivePiece.Location);

                // Each key pair is expected to undo the other: Control turns the piece and Alt
                // turns it back, and tilde changes its cells while pipe restores them.
                Press(Keys.LeftControl);
                string[] turned = Cells(new[] { ActivePiece });
                Assert.NotEqual(cells, turned);
                Press(Keys.LeftAlt);
                Assert.Equal(cells, Cells(new[] { ActivePiece }));
                Press(Keys.OemTilde);
                Assert.NotEqual(cells, Cells(new[] { ActivePiece }));
                Press(Keys.OemPipe);
                Assert.Equal(cells, Cells(new[] { ActivePiece }));

                // A full-right fast-move stick moves the piece two columns within a single input
                // state.
                Act(Stick(GameActionCartesian.FastMove, new Vector2(1, 0)));
                Assert.Equal(start.X + 2, ActivePiece.Location.X);
                // The stick is set back to zero so its movement does not carry into the rotation
                // checks that follow.
                Act(Stick(GameActionCartesian.FastMove, Vector2.Zero));
                // With the rotation-position stick held right, a turn gives cells that differ from
                // a plain turn, so the stick moves the pivot.
                Act(Stick(GameActionCartesian.RotationPosition, new Vector2(1, 0)));
                Press(Keys.LeftControl);
                Assert.NotEqual(turned, Cells(new[] { ActivePiece }));
                Press(Keys.LeftAlt);
                Act(Stick(GameActionCartesian.RotationPosition, Vector2.Zero));

                int id = ActivePiece.Item.Id;
                // Caps Lock swaps the active piece for another and Backspace swaps it back.
                // Item.Id tells the two apart.
                Press(Keys.CapsLock);
                Assert.NotEqual(id, ActivePiece.Item.Id);
                Press(Keys.Back);
                Assert.Equal(id, ActivePiece.Item.Id);

                // A full-strength slide right fills the private stagedPiece field with a piece
                // whose rightmost block is in column 9, the last column of this 10-wide board.
                Act(Ray(GameActionRay.SlideRight, 1f));
                PositionedPiece staged = Get<PositionedPiece>(Board, "stagedPiece");
                Assert.Equal(9, staged.Enumerate().Max(block => block.Location.X));
                string[] stagedCells = Cells(new[] { staged });
                Act(Ray(GameActionRay.SlideLeft, 1f));
                // Turning while a piece is staged turns the staged piece, which is the first
                // preview piece. The active piece keeps its id.
                Press(Keys.LeftControl);
                Assert.NotEqual(stagedCells, Cells(new[] { Get<PositionedPiece>(Board, "stagedPiece") }));
                Assert.Same(Get<PositionedPiece>(Board, "stagedPiece").Item, Board.CurrentPieceManager.GetPreviewPiece(0));
                Assert.Equal(id, ActivePiece.Item.Id);
                // Both slide amounts are set back to zero so staging ends before the drop.
                Act(Ray(GameActionRay.SlideLeft, 0f));
                Act(Ray(GameActionRay.SlideRight, 0f));

                // Space drops the active piece so its lowest block sits at row 21 on this board,
                // and the same piece is still active afterwards.
                Press(Keys.Space);
                Assert.Equal(21, ActivePiece.Enumerate().Max(block => block.Location.Y));
                Assert.Equal(id, ActivePiece.Item.Id);
            });
        }

        [Fact]
        public void AFilledRowIsClearedAndCountedAndTheDropLimitEndsTheGame()
        {
            Run(() =>
            {
                // The board is two columns wide with a monomino already at column 1, row 4, so the
                // next monomino completes that row. The game then ends by its drop limit without a
                // loss.
                Play(Small(2, 4, Monomino, Piece(1, 4, Monomino)));
                Sidebar sidebar = Get<Sidebar>(Board, "sidebar");
                Assert.Equal(GameMode.Ended, PlayUntilEnded());
                Assert.Empty(Landed);
                Assert.Equal(1, sidebar.Completes);
                Assert.Equal(1, sidebar.Clears);
                Assert.False(Board.Lost);
                // From the ended screen, P goes to the menu and the game instance is gone.
                Assert.Equal(GameMode.Menu, Press(Keys.P));
                Assert.Null(Instance);
            });
        }

        [Fact]
        public void PiecesFallAsTheFallStyleSays()
        {
            Run(() =>
            {
                // With the default fall style, the domino and the two monominoes make two
                // completions and leave an empty board.
                Play(Small(2, 4, VerticalDomino, Piece(1, 5, Monomino), Piece(1, 3, Monomino)));
                Sidebar sidebar = Get<Sidebar>(Board, "sidebar");
                PlayUntilEnded();
                Assert.Empty(Landed);
                Assert.Equal(2, sidebar.Completes);

                // The settings are rebuilt rather than reused, so only the fall style differs
                // between the two games.
                GameSettings wholeLine = Small(2, 4, VerticalDomino, Piece(1, 5, Monomino), Piece(1, 3, Monomino));
                wholeLine.Fall = FallStyle.RemoveWholeLine;
                Play(wholeLine);
                sidebar = Get<Sidebar>(Board, "sidebar");
                PlayUntilEnded();
                // With Remove Whole Line, only one completion is counted and cells 0,5 and 1,4
                // remain.
                Assert.Equal(new[] { "0,5", "1,4" }, Cells(Landed));
                Assert.Equal(1, sidebar.Completes);
            });
        }

        [Fact]
        public void APieceStuckAboveTheStagingLineLosesTheGame()
        {
            Run(() =>
            {
                // Because nothing ever completes, monominoes pile up in the single column until
                // the game is lost with three cells landed.
                GameSettings settings = Small(1, 2, Monomino);
                settings.MaximumDropPieces = 0;
                settings.Complete = CompleteStyle.Nothing;
                Play(settings);
                Assert.Equal(GameMode.Ended, PlayUntilEnded());
                Assert.True(Board.Lost);
                Assert.Equal(new[] { "0,0", "0,1", "0,2" }, Cells(Landed));
                Assert.Equal(GameMode.Menu, Press(Keys.Escape));

                // Staging below changes where the losing piece stops, leaving two landed cells
                // instead of three.
                settings.Stage = StageType.Below;
                Play(settings);
                Assert.Equal(GameMode.Ended, PlayUntilEnded());
                Assert.True(Board.Lost);
                Assert.Equal(new[] { "0,0", "0,1" }, Cells(Landed));
            });
        }

        [Fact]
        public void PauseAndQuitScreensGoWhereTheirButtonsSay()
        {
            Run(() =>
            {
                Play(Still(10, 18, LTetromino));
                // Each Press returns the mode it led to. From Paused, Space opens help and Left
                // goes back. From Quitting, Escape returns to the game, F1 leaves help, and P goes
                // to the menu and drops the instance.
                Assert.Equal(GameMode.Paused, Press(Keys.P));
                Assert.Equal(GameMode.Help, Press(Keys.Space));
                Assert.Equal(GameMode.Paused, Press(Keys.Left));
                Assert.Equal(GameMode.Game, Press(Keys.P));
                Assert.Equal(GameMode.Quitting, Press(Keys.Escape));
                Assert.Equal(GameMode.Game, Press(Keys.Escape));
                Assert.Equal(GameMode.Quitting, Press(Keys.Escape));
                Assert.Equal(GameMode.Help, Press(Keys.Space));
                Assert.Equal(GameMode.Quitting, Press(Keys.F1));
                Assert.Equal(GameMode.Menu, Press(Keys.P));
                Assert.Null(Instance);
            });
        }

        [Fact]
        public void ActingOnTheStartingPiecesShowsTheMessageUntilAButton()
        {
            Run(() =>
            {
                GameSettings settings = Still(3, 18, Monomino);
                // With High at 2, pressing Left during the starting pieces gives Message mode with
                // the explanation. Down keeps the message up, and Control returns to the game.
                settings.High = 2;
                Play(settings);
                Assert.Equal(GameMode.Message, Press(Keys.Left));
                Assert.StartsWith("These pieces dropping at the beginning of the game can't be manipulated.", Instance.PlayerMessage);
                Assert.Equal(GameMode.Message, Press(Keys.Down));
                Assert.Equal(GameMode.Game, Press(Keys.LeftControl));
            });
        }
    }
}

/*
 * Checks the rules behind play through small games, direct calls on static helpers, and reflection
 * on private members. Pure helpers such as NewValue, SettingsReflector, InputState.Combine and the
 * generators are called without the game running. Checks that need content, a board or drawing run
 * inside Run on the shared fixture. Private members such as Mode, Stage, currentBoardPieces and
 * spriteBatch are reached by name, so renaming any of them breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quaronix.Flex.GameModes;
using Xunit;

namespace Quaronix.Flex.Tests
{
    public class RulesTests : GameTest
    {
        public RulesTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Drops one monomino into column 1 of a 4 by 4 board and returns the completions counted
        /// and the cells left.
        /// </summary>
        private Tuple<int, string[]> DropInColumnOne(CompleteStyle style, int count, params Point[] filled)
        {
            // Each filled point becomes a monomino placed at that cell. The completion count is
            // read from the private sidebar after the game ends, so it covers the whole game.
            GameSettings settings = Small(4, 4, Monomino, filled.Select(cell => Piece(cell.X, cell.Y, Monomino)).ToArray());
            settings.Complete = style;
            settings.CompleteCount = count;
            Play(settings);
            PlayUntilEnded();
            return Tuple.Create(Get<Sidebar>(Board, "sidebar").Completes, Cells(Landed));
        }

        [Fact]
        public void CompletionStylesAndCountsClearWhatTheySay()
        {
            Run(() =>
            {
                // Row 4 is missing only column 1, and 0,3 sits above it. The drop fills row 4,
                // which clears as one completion, and the block from 0,3 ends up at 0,4.
                var line = DropInColumnOne(CompleteStyle.Lines, 1, new Point(0, 4), new Point(2, 4), new Point(3, 4), new Point(0, 3));
                Assert.Equal(1, line.Item1);
                Assert.Equal(new[] { "0,4" }, line.Item2);
                // With a count of 2, a single full row is not enough, so nothing completes.
                var oneOfTwoLines = DropInColumnOne(CompleteStyle.Lines, 2, new Point(0, 4), new Point(2, 4), new Point(3, 4), new Point(0, 3));
                Assert.Equal(0, oneOfTwoLines.Item1);
                // Row 4 is already full, so the drop lands at 1,3 and fills row 3 as well. The two
                // rows together count as one completion, and 3,2 falls to 3,4.
                var twoLines = DropInColumnOne(CompleteStyle.Lines, 2, new Point(0, 4), new Point(1, 4), new Point(2, 4), new Point(3, 4),
                    new Point(0, 3), new Point(2, 3), new Point(3, 3), new Point(3, 2));
                Assert.Equal(1, twoLines.Item1);
                Assert.Equal(new[] { "3,4" }, twoLines.Item2);
                // Straight with count 3: 0,4 and 2,4 plus the drop at 1,4 make a run of three,
                // which is one completion. The block at 3,3 falls to 3,4.
                var straight = DropInColumnOne(CompleteStyle.Straight, 3, new Point(0, 4), new Point(2, 4), new Point(3, 3));
                Assert.Equal(1, straight.Item1);
                Assert.Equal(new[] { "3,4" }, straight.Item2);
                // Squares with count 2: 0,4, 1,4 and 0,3 plus the drop at 1,3 form a 2 by 2
                // square. The block at 3,4 stays.
                var square = DropInColumnOne(CompleteStyle.Squares, 2, new Point(0, 4), new Point(1, 4), new Point(0, 3), new Point(3, 4));
                Assert.Equal(1, square.Item1);
                Assert.Equal(new[] { "3,4" }, square.Item2);
                // Nothing never completes, so the three placed blocks and the dropped one remain
                // as four cells.
                var nothing = DropInColumnOne(CompleteStyle.Nothing, 1, new Point(0, 4), new Point(2, 4), new Point(3, 4));
                Assert.Equal(0, nothing.Item1);
                Assert.Equal(4, nothing.Item2.Length);
            });
        }

        [Fact]
        public void NewValueStepsWithinItsLimitsAndWrapsAtThem()
        {
            // Steps of 5 between 0 and 10. Going up, 3 gives 8, and 8 stops at 10 rather than 13;
            // only a value already at 10 wraps to 0. Going down, 3 stops at 0, and only 0 wraps to
            // 10.
            Assert.Equal(8, AutoSettingMenuItem.NewValue(3, true, 0, 10, 5));
            Assert.Equal(10, AutoSettingMenuItem.NewValue(8, true, 0, 10, 5));
            Assert.Equal(0, AutoSettingMenuItem.NewValue(10, true, 0, 10, 5));
            Assert.Equal(10, AutoSettingMenuItem.NewValue(0, false, 0, 10, 5));
            Assert.Equal(0, AutoSettingMenuItem.NewValue(3, false, 0, 10, 5));
        }

        [Fact]
        public void SettingsCompareCopyAndRandomiseByTheirModes()
        {
            // Differences in ShowDropShadow and Music do not make AreEqual false, but a different
            // BoardWidth does.
            var settings = new GameSettings { ShowDropShadow = false, Music = Music.Off };
            Assert.True(SettingsReflector.AreEqual(settings, new GameSettings()));
            settings.BoardWidth = 4;
            Assert.False(SettingsReflector.AreEqual(settings, new GameSettings()));

            var copy = new GameSettings();
            settings.StartedMessage = "Hello";
            // Update copies into its first argument from its second, including the message string
            // and the shadow flag that AreEqual ignores.
            SettingsReflector.Update(copy, settings);
            Assert.Equal(4, copy.BoardWidth);
            Assert.Equal("Hello", copy.StartedMessage);
            Assert.False(copy.ShowDropShadow);

            // Fifty draws give some confidence that every randomised field stays inside these
            // ranges and that the fall style is a defined enum value.
            for (int i = 0; i < 50; i++)
            {
                GameSettings random = SettingsReflector.Random();
                Assert.InRange(random.BoardWidth, 1, 100);
                Assert.InRange(random.CompleteCount, 1, 10);
                Assert.InRange(random.NumberOfColors, 1, 9);
                Assert.InRange(random.PiecesToPreview, 0, 1);
                Assert.InRange(random.BaseDropSpeed.TotalMilliseconds, 0, 10000);
                Assert.True(Enum.IsDefined(typeof(FallStyle), random.Fall));
            }
        }

        [Fact]
        public void InputStatesCombineActionsAndSumSticksAndTriggers()
        {
            // The null entry among left's Cartesians is expected to be skipped by Combine without
            // throwing.
            var left = new Input.InputState
            {
                Actions = new[] { GameAction.Left },
                Cartesians = new[] { Tuple.Create(GameActionCartesian.FastMove, new Vector2(1, 0)), null },
                Rays = new[] { Tuple.Create(GameActionRay.SlideLeft, .25f) },
            };
            var right = new Input.InputState
            {
                Actions = new[] { GameAction.Clockwise },
                Cartesians = new[] { Tuple.Create(GameActionCartesian.FastMove, new Vector2(0, 1)) },
                Rays = new[] { Tuple.Create(GameActionRay.SlideLeft, .5f), Tuple.Create(GameActionRay.SlideRight, 1f) },
            };
            // Actions are kept in input order, and entries of the same kind are summed. Stick
            // (1,0) plus (0,1) gives (1,1), and SlideLeft .25 plus .5 gives .75. SlideRight stays
            // a separate ray, leaving two rays.
            Input.InputState both = Input.InputState.Combine(new[] { left, right });
            Assert.Equal(new[] { GameAction.Left, GameAction.Clockwise }, both.Actions);
            Assert.Equal(new Vector2(1, 1), both.Cartesians.Single().Item2);
            Assert.Equal(.75f, both.Rays.Single(ray => ray.Item1 == GameActionRay.SlideLeft).Item2);
            Assert.Equal(2, both.Rays.Count());
        }

        [Fact]
        public void HeldKeysRepeatAfterTheirDelays()
        {
            Run(() =>
            {
                // Holds the given keys and computes input at a time one day plus the offset, so
                // successive calls form a rising timeline on one base.
                Func<int, Keys[], IEnumerable<GameAction>> at = (milliseconds, keys) =>
                {
                    Hold(keys);
                    return Keyboard.CalculateInputState(new GameTime(TimeSpan.FromDays(1) + TimeSpan.FromMilliseconds(milliseconds), TimeSpan.Zero)).Actions;
                };
                // Left fires on press, stays quiet at 150 ms and repeats by 250 ms. Released at
                // 260 and pressed again at 270, it fires at once.
                Assert.Equal(new[] { GameAction.Left }, at(0, new[] { Keys.Left }));
                Assert.Empty(at(150, new[] { Keys.Left }));
                Assert.Equal(new[] { GameAction.Left }, at(250, new[] { Keys.Left }));
                Assert.Empty(at(260, new Keys[0]));
                Assert.Equal(new[] { GameAction.Left }, at(270, new[] { Keys.Left }));
                // Control has a longer delay: quiet 900 ms after its press, firing again 1100 ms
                // after it. P never repeats while held.
                Assert.Equal(new[] { GameAction.Clockwise }, at(1000, new[] { Keys.LeftControl }));
                Assert.Empty(at(1900, new[] { Keys.LeftControl }));
                Assert.Equal(new[] { GameAction.Clockwise }, at(2100, new[] { Keys.LeftControl }));
                Assert.Equal(new[] { GameAction.Pause }, at(3000, new[] { Keys.P }));
                Assert.Empty(at(3900, new[] { Keys.P }));
                Assert.Empty(at(4000, new Keys[0]));
            });
        }

        [Fact]
        public void ModeChangesRememberOneScreenForGoBack()
        {
            Run(() =>
            {
                // Mode is a non-public instance property. Setting NoAction keeps the current mode,
                // and GoBack returns to the mode before it.
                PropertyInfo mode = typeof(FlexGame).GetProperty("Mode", BindingFlags.NonPublic | BindingFlags.Instance);
                mode.SetValue(Flex, GameMode.Menu);
                mode.SetValue(Flex, GameMode.KeyboardHelp);
                mode.SetValue(Flex, GameMode.NoAction);
                Assert.Equal(GameMode.KeyboardHelp, Mode);
                mode.SetValue(Flex, GameMode.GoBack);
                Assert.Equal(GameMode.Menu, Mode);
                // Puts the game back on the menu after the mode was changed directly.
                OnMenu();
            });
        }

        [Fact]
        public void PiecesRestingOnPiecesOnTheFloorAreHeldAndLoopsAreFound()
        {
            Run(() =>
            {
                // The board is 3 by 6. The piece at 0,5 rests on the one at 0,6, which touches the
                // floor, and the piece at 2,3 has nothing under it.
                var board = new Board(Small(3, 6, Monomino), new Rectangle(0, 0, 600, 600), Get<SpriteBatch>(Flex, "spriteBatch"), Content);
                PositionedPiece floor = Piece(0, 6, Monomino), resting = Piece(0, 5, Monomino), floating = Piece(2, 3, Monomino);
                Get<List<PositionedPiece>>(board, "currentBoardPieces").AddRange(new[] { floor, resting, floating });
                var held = new Dictionary<PositionedPiece, object>();
                var free = new Dictionary<PositionedPiece, object>();
                // The check follows the resting piece down to the floor piece and records both in
                // held. The floating piece returns false.
                Assert.True(FallDependencyMath.CheckIfPieceBlockedByWall(resting, held, free, new Dictionary<PositionedPiece, object>(), board));
                Assert.False(FallDependencyMath.CheckIfPieceBlockedByWall(floating, held, free, new Dictionary<PositionedPiece, object>(), board));
                Assert.Equal(new[] { floor, resting }.OrderBy(p => p.GetHashCode()), held.Keys.OrderBy(p => p.GetHashCode()));

                var interlocked = new Board(Small(3, 6, Monomino), new Rectangle(0, 0, 600, 600), Get<SpriteBatch>(Flex, "spriteBatch"), Content);
                // The hook and cup templates are placed so their blocks interleave, and the hook
                // also rests on the domino that reaches the floor. Both count as blocked, and
                // nothing is marked free.
                PositionedPiece onFloor = Piece(0, 5, VerticalDomino);
                PositionedPiece hook = Piece(0, 2, new Template("Hook", 1, 2, 0, 0, 0, 1, 0, 2));
                PositionedPiece cup = Piece(1, 3, new Template("Cup", 0, 0, 1, 0, 1, 1, 1, 2, 0, 2));
                Get<List<PositionedPiece>>(interlocked, "currentBoardPieces").AddRange(new[] { hook, cup, onFloor });
                held = new Dictionary<PositionedPiece, object>();
                free = new Dictionary<PositionedPiece, object>();
                foreach (PositionedPiece piece in new[] { hook, cup })
                {
                    Assert.True(FallDependencyMath.CheckIfPieceBlockedByWall(piece, held, free, new Dictionary<PositionedPiece, object>(), interlocked));
                }
                Assert.Empty(free);
            });

            // a and b each depend on the other, while c depends only on a downward wall, so c is
            // in no loop.
            PositionedPiece a = new PositionedPiece(Point.Zero, null), b = new PositionedPiece(Point.Zero, null), c = new PositionedPiece(Point.Zero, null);
            var loops = FallDependencyLoopChecker.CheckForFallDependencyLoops(new Dictionary<PositionedPiece, List<IBlockingItem>>
            {
                { a, new List<IBlockingItem> { b } },
                { b, new List<IBlockingItem> { a } },
                { c, new List<IBlockingItem> { new BlockingWall { Direction = GameAction.Down } } },
            }).ToList();
            // Two loops are reported, and each contains exactly a and b.
            Assert.Equal(2, loops.Count);
            Assert.All(loops, loop => Assert.Equal(new[] { a, b }.OrderBy(p => p.GetHashCode()), loop.Keys.OrderBy(p => p.GetHashCode())));
        }

        [Fact]
        public void GeneratorsDealTheSizesAskedForWithMirrorsOnlyWithoutFlip()
        {
            // With flip allowed, mirror images count as one shape, giving 5 tetrominoes and 12
            // pentominoes. Without flip, mirrors are separate, giving 7 and 18.
            Assert.Equal(5, new OminoGenerator.Tetromino(new GameSettings { AllowFlip = true }).All().Count());
            Assert.Equal(7, new OminoGenerator.Tetromino(new GameSettings { AllowFlip = false }).All().Count());
            Assert.Equal(12, new OminoGenerator.Pentomino(new GameSettings { AllowFlip = true }).All().Count());
            Assert.Equal(18, new OminoGenerator.Pentomino(new GameSettings { AllowFlip = false }).All().Count());
            Run(() =>
            {
                // Only triominoes and pentominoes are chosen and easter eggs are off, so every
                // piece dealt has 3 or 5 blocks.
                var generator = new OminoGenerator(new GameSettings { PiecesToUse = Pieces.Triomino | Pieces.Pentomino, EasterEggs = false }, Content);
                for (int i = 0; i < 30; i++)
                {
                    Assert.Contains(generator.Next().Enumerate().Count(), new[] { 3, 5 });
                }
                Piece first = Piece(0, 0, Monomino).Item;
                // A future-piece manager given a first piece deals that same instance first.
                Assert.Same(first, new FuturePieceManager(new GameSettings { EasterEggs = false }, Content, first).Next());
            });
        }

        [Fact]
        public void PiecesTurnAboutTheirPivotAndKickOffWalls()
        {
            Run(() =>
            {
                // One clockwise turn lays the straight triomino horizontal through its pivot at
                // 0,0. Three more turns bring it back to vertical.
                PositionedPiece straight = Piece(0, 0, new OminoGenerator.Triomino(new GameSettings())["Straight Triomino"]);
                straight.Item.Rotate(GameAction.Clockwise);
                Assert.Equal(new[] { "-1,0", "0,0", "1,0" }, Cells(new[] { straight }));
                straight.Item.Rotate(GameAction.Clockwise);
                straight.Item.Rotate(GameAction.Clockwise);
                straight.Item.Rotate(GameAction.Clockwise);
                Assert.Equal(new[] { "0,-1", "0,0", "0,1" }, Cells(new[] { straight }));

                Template line = new Template("Line", 0, 0, 1, 0, 2, 0, 3, 0, 4, 0);
                PositionedPiece once = Piece(0, 0, line), twice = Piece(0, 0, line);
                // Setting the same rotation position twice matches setting it once, so the
                // position replaces the old one rather than adding to it.
                once.Item.SetRotationPosition(new Vector2(.5f, 0));
                twice.Item.SetRotationPosition(new Vector2(.5f, 0));
                twice.Item.SetRotationPosition(new Vector2(.5f, 0));
                once.Item.Rotate(GameAction.Clockwise);
                twice.Item.Rotate(GameAction.Clockwise);
                Assert.Equal(Cells(new[] { once }), Cells(new[] { twice }));

                // On the 6-wide board, four Left presses put the straight tetromino against column
                // 0.
                foreach (bool wallKick in new[] { true, false })
                {
                    GameSettings settings = Still(6, 10, new OminoGenerator.Tetromino(new GameSettings())["Straight Tetromino"]);
                    settings.WallKick = wallKick;
                    Play(settings);
                    for (int step = 0; step < 4; step++)
                    {
                        Press(Keys.Left);
                    }
                    string[] atWall = Cells(new[] { ActivePiece });
                    Assert.StartsWith("0,", atWall[0]);
                    Press(Keys.LeftControl);
                    // Turning against the wall changes the cells only when wall kick is on.
                    Assert.Equal(wallKick, !atWall.SequenceEqual(Cells(new[] { ActivePiece })));
                }
            });
        }

        [Fact]
        public void HolidaysFollowTheDateAndTheEasterEggsOption()
        {
            // The holiday checks follow today's date. With easter eggs off, all three return
            // false.
            DateTime today = DateTime.Today;
            Assert.Equal(today.Month == 2 && today.Day == 14, new GameSettings().ShouldDoValentinesDay());
            Assert.Equal(today.Month == 12 && today.Day == 25, new GameSettings().ShouldDoWinter());
            var off = new GameSettings { EasterEggs = false };
            Assert.False(off.ShouldDoValentinesDay() || off.ShouldDoWinter() || off.ShouldDoEaster());
            Run(() =>
            {
                // With no piece sets chosen and a sequential loop, the first piece's name ends in
                // Hexomino on that holiday and in F otherwise. With easter eggs off, the piece
                // dealt has a single block.
                Assert.Equal(today.Month == 2 && today.Day == 14 ? "Hexomino" : "F",
                    new OminoGenerator(new GameSettings { PiecesToUse = Pieces.None, NextPiece = PiecePattern.SequentialLoop }, Content).Next().ToString().Split(' ').Last());
                Assert.Single(new OminoGenerator(new GameSettings { PiecesToUse = Pieces.None, EasterEggs = false }, Content).Next().Enumerate());
            });
        }

        [Fact]
        public void GlueJoinsTheBlocksOfALandedPieceWhenPiecesFall()
        {
            Run(() =>
            {
                GameSettings settings = Still(2, 10, VerticalDomino);
                // A hard drop lands the vertical domino at once, so after 20 frames exactly one
                // piece has landed.
                settings.QuickDrop = QuickDropStyle.Hard;
                Play(settings);
                Press(Keys.Space);
                Frame(20);
                Assert.Single(Landed);
                int width = App.GraphicsDevice.PresentationParameters.BackBufferWidth;
                // The frame is drawn into an off-screen target the size of the back buffer, then
                // read back as pixels.
                var target = new RenderTarget2D(App.GraphicsDevice, width, App.GraphicsDevice.PresentationParameters.BackBufferHeight);
                App.GraphicsDevice.SetRenderTarget(target);
                Flex.Draw();
                App.GraphicsDevice.SetRenderTarget(null);
                var colors = new Color[target.Width * target.Height];
                target.GetData(colors);
                // Reads the pixel at a rectangle's centre, indexing the array row by row with the
                // back-buffer width.
                Func<Rectangle, Color> at = rectangle => colors[rectangle.Center.Y * width + rectangle.Center.X];
                Point top = new Point(Landed[0].Enumerate().Min(block => block.Location.X), Landed[0].Enumerate().Min(block => block.Location.Y));
                // ValleyRectangleD takes doubled coordinates, so odd Y values fall between rows.
                // The point between the domino's two blocks is white glue, and the point above the
                // top block is not.
                Assert.Equal(Color.White, at(Board.ValleyRectangleD(new Point(2 * top.X, 2 * top.Y + 1))));
                Assert.NotEqual(Color.White, at(Board.ValleyRectangleD(new Point(2 * top.X, 2 * top.Y - 1))));
            });
        }

        [Fact]
        public void F1AndPagingMeanNothingInPlayAndAnUnpluggedPadPauses()
        {
            Run(() =>
            {
                Play(Still(6, 10, Monomino));
                // F1, Page Up and Page Down leave the mode unchanged during play.
                Assert.Equal(GameMode.Game, Press(Keys.F1));
                Assert.Equal(GameMode.Game, Press(Keys.PageUp));
                Assert.Equal(GameMode.Game, Press(Keys.PageDown));
                Input pad = App.Inputs.First(input => input.PlayerIndex == PlayerIndex.One);
                // Marking player one's input as activated and then running frames pauses the game
                // and clears the flag again.
                pad.IsActivated = true;
                Assert.Equal(GameMode.Paused, Frame(20));
                Assert.False(pad.IsActivated);
            });
        }

        [Fact]
        public void RandomStartsReachEveryColumnThePieceFits()
        {
            Run(() =>
            {
                GameSettings settings = Small(5, 10, Monomino);
                settings.RandomStartPosition = true;
                var board = new Board(settings, new Rectangle(0, 0, 600, 600), Get<SpriteBatch>(Flex, "spriteBatch"), Content);
                // Stage is non-public and is called by reflection 200 times on a 5-wide board. The
                // monomino's start column must cover each of columns 0 to 4.
                MethodInfo stage = typeof(Board).GetMethod("Stage", BindingFlags.NonPublic | BindingFlags.Instance);
                Piece monomino = Piece(0, 0, Monomino).Item;
                var columns = Enumerable.Range(0, 200).Select(i => ((Point)stage.Invoke(board, new object[] { monomino })).X).Distinct().OrderBy(x => x);
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, columns);
            });
        }
    }
}

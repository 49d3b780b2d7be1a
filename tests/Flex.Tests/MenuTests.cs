/*
 * Drives the shared running game's main menu with key presses and checks what a player would see:
 * the selected entry, the description's scroll offset, and the game mode after each press. Every
 * test body goes through Run so it executes on the fixture's game thread. Each scenario begins
 * with OnMenu, because all tests share one App and must not inherit the previous test's submenu,
 * mode or game.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Quaronix.Flex.GameModes;
using Quaronix.Flex.Menu;
using Xunit;

namespace Quaronix.Flex.Tests
{
    public class MenuTests : GameTest
    {
        public MenuTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Reads the raw menuEntries list at SelectedIndex, so the index counts category rows too.
        /// SelectedIndex 8 below is therefore a list position, not an item count.
        /// </summary>
        private string Selected { get { return Get<List<MenuEntry>>(Navigator, "menuEntries")[Navigator.SelectedIndex].MenuItem.DisplayValue; } }

        [Fact]
        public void SelectionMovesSkipsCategoriesWrapsAndOpensAndLeavesSubmenus()
        {
            // Run is needed here because the GL context belongs to the fixture's thread.
            Run(() =>
            {
                OnMenu();
                Assert.Equal("Start Game", Selected);
                Press(Keys.Down);
                Assert.Equal("Options", Selected);
                // From Start Game, Up returns to it and a second Up wraps to the last item, Quit;
                // the Down below wraps back to the first.
                Press(Keys.Up);
                Press(Keys.Up);
                Assert.Equal("Quit", Selected);
                Press(Keys.Down);
                Assert.Equal("Start Game", Selected);

                // Opening a submenu selects its first item. Each of the next two presses leaves
                // one level and reselects the item that opened it.
                Choose("Help");
                Assert.Equal("Gamepad Controls", Selected);
                Choose("Version History");
                Assert.Equal("Alpha note", Selected);
                Press(Keys.Back);
                Assert.Equal("Version History", Selected);
                Press(Keys.CapsLock);
                Assert.Equal("Help", Selected);
                Assert.Equal(GameMode.Menu, Mode);
            });
        }

        [Fact]
        public void PageDownAndUpScrollALongDescription()
        {
            Run(() =>
            {
                OnMenu();
                // Sets the selection directly rather than pressing Down eight times. The Frame
                // that follows lets the description area show the Credits text before paging.
                Navigator.SelectedIndex = 8;
                Assert.Equal("Credits", Selected);
                Frame(20);
                var description = Get<ScrollArea>(Navigator, "descriptionScrollArea");
                Press(Keys.PageDown);
                // One PageDown moves the offset from 0 to 50, and PageUp brings it back to 0.
                Assert.Equal(50f, Get<float>(description, "scrollOffset"));
                Press(Keys.PageUp);
                Assert.Equal(0f, Get<float>(description, "scrollOffset"));
                Press(Keys.Down);
                Assert.Equal(0f, Get<float>(description, "scrollOffset"));
            });
        }

        [Fact]
        public void StartGameShowsTheObjectiveThenARotateBeginsPlay()
        {
            Run(() =>
            {
                OnMenu();
                Assert.Equal(GameMode.Started, Choose("Start Game"));
                Assert.NotNull(Instance);
                Assert.Contains("When 1 entire row of the board is filled.", ObjectiveText.GetStartedText(App.MenuSettings));
                // A rotate key dismisses the objective screen and begins play.
                Assert.Equal(GameMode.Game, Press(Keys.LeftAlt));

                OnMenu();
                // P also starts a game from the menu; CapsLock on the objective screen goes back
                // to the menu and drops the game instance.
                Assert.Equal(GameMode.Started, Press(Keys.P));
                Assert.Equal(GameMode.Menu, Press(Keys.CapsLock));
                Assert.Null(Instance);
            });
        }

        [Fact]
        public void HelpPagesOpenAndGoBack()
        {
            Run(() =>
            {
                OnMenu();
                // Space and F1 open the two help screens straight from the menu, and the next key
                // press closes each one.
                Assert.Equal(GameMode.Help, Press(Keys.Space));
                Assert.Equal(GameMode.Menu, Press(Keys.Left));
                Assert.Equal(GameMode.KeyboardHelp, Press(Keys.F1));
                Assert.Equal(GameMode.Menu, Press(Keys.Right));

                Choose("Help");
                Assert.Equal(GameMode.Help, Choose("Gamepad Controls"));
                Assert.Equal(GameMode.Menu, Press(Keys.Enter));
                Assert.Equal(GameMode.KeyboardHelp, Choose("Keyboard Controls"));
                Assert.Equal(GameMode.Menu, Press(Keys.Enter));
                // These text pages keep the mode at Menu and only select an item whose description
                // holds the page.
                foreach (string page in new[] { "General", "F.A.Q.", "Bugs", "About" })
                {
                    Assert.Equal(GameMode.Menu, Choose(page));
                    Assert.Equal(page, Selected);
                    Assert.False(string.IsNullOrEmpty(Item(page).Description));
                }

                Assert.Equal(GameMode.Started, Choose("Diagnostics"));
                Assert.True(Board.Settings.Diagnostics);
                // The message starts with button tokens, which Text draws as buttons.
                Assert.StartsWith("Diagnostics:[X][Y]", Board.Settings.StartedMessage);
                Assert.Equal(GameMode.Game, Press(Keys.LeftControl));
            });
        }

        [Fact]
        public void QuitAndBackOnTheMenuEndTheProgram()
        {
            Run(() =>
            {
                OnMenu();
                Assert.Equal(GameMode.Quit, Choose("Quit"));
                OnMenu();
                Assert.Equal(GameMode.Quit, Press(Keys.Escape));
                // Leaves the shared game on the menu again, since Frame reported Quit.
                OnMenu();
            });
        }

        [Fact]
        public void EachTutorialStartsItsBoardWithItsPiecesAndMessage()
        {
            Run(() =>
            {
                foreach (string tutorial in new[] { "Custom Rotation Position", "Fall Style - Pieces Fall", "Pre-manipulate pieces" })
                {
                    OnMenu();
                    Choose("Tutorials");
                    Assert.Equal(GameMode.Started, Choose(tutorial));
                    GameSettings settings = Board.Settings;
                    Assert.Contains("you will be expected to get", settings.StartedMessage);
                    Assert.Equal(Pieces.Custom, settings.PiecesToUse);
                    Assert.Equal(GameMode.Game, Press(Keys.LeftControl));
                    // Play begins with every start piece landed, and the falling piece has as many
                    // blocks as the first custom template has points.
                    Assert.Equal(settings.StartPieces.Length, Landed.Count);
                    Assert.Equal(settings.CustomDropPieces[0].Points.Count, ActivePiece.Item.Enumerate().Count());
                }
            });
        }
    }
}

/*
 * Checks what startup leaves in place: loaded content, storage, inputs, the four title boards and
 * full-screen handling. Each test runs its checks inside Run from GameTest. Private fields are
 * read and written through Get and Set by their name strings, so renaming such a field breaks
 * these tests at run time, not at compile time.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quaronix.Flex.Menu;
using Xunit;

namespace Quaronix.Flex.Tests
{
    public class StartTests : GameTest
    {
        public StartTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void StartLoadsContentReadiesStorageAndDropsTheTitlePieces()
        {
            Run(() =>
            {
                Assert.Same(App, Quaronix.Flex.App.Instance);
                Assert.All(Content.ComplexBlockImages, texture => Assert.NotNull(texture));
                Assert.All(new object[]
                {
                    Content.Glue, Content.SolidTexture, Content.VerticalGradient, Content.XGradient,
                    Content.LandingEffect, Content.ActionEffect, Content.FailedEffect, Content.CompleteEffect, Content.LoseGameEffect,
                    Content.ClearMusic, Content.BackgroundMusic, Content.BackgroundMusicLoop, Content.Font, Content.Text, Content.HowToPlay
                }, Assert.NotNull);
                Assert.NotNull(Content.Storage);
                // The expected count of five fails as soon as an input source is added or removed.
                Assert.Equal(5, App.Inputs.Count);
                Assert.True(File.Exists(Path.Combine(fixture.StorageFolder, "Custom.flex")));

                // Turning the keyboard off and forcing Controller mode keeps the game on the title
                // screen while the frames advance.
                Keyboard.IsActivated = false;
                Set(Flex, "_mode", GameMode.Controller);
                var titleBoards = Get<System.Collections.Generic.List<Board>>(Menu, "menuBoardList");
                Assert.Equal(4, titleBoards.Count);
                // Up to 200 frames of Frame(250) each; the loop ends early once every title board
                // holds a piece, and every frame must leave the mode at Controller.
                for (int frame = 0; frame < 200 && titleBoards.Any(board => Get<System.Collections.IList>(board, "currentBoardPieces").Count == 0); frame++)
                {
                    Assert.Equal(GameMode.Controller, Frame(250));
                }
                // Exactly one piece per board, so a board left empty after 200 frames fails, and
                // so does a board that got two.
                Assert.All(titleBoards, board => Assert.Single(Get<System.Collections.IList>(board, "currentBoardPieces")));
            });
        }

        [Fact]
        public void StartOnTheKeyboardActivatesItAndOpensTheMenu()
        {
            Run(() =>
            {
                Set(Flex, "_mode", GameMode.Controller);
                Keyboard.IsActivated = false;
                // Space changes neither the mode nor the keyboard flag; P in the next step does
                // both.
                Assert.Equal(GameMode.Controller, Press(Keys.Space));
                Assert.False(Keyboard.IsActivated);
                Assert.Equal(GameMode.Menu, Press(Keys.P));
                Assert.True(Keyboard.IsActivated);
            });
        }

        [Fact]
        public void FullScreenFollowsItsArguments()
        {
            Run(() =>
            {
                var graphics = Get<GraphicsDeviceManager>(App, "graphics");
                Assert.True(graphics.IsFullScreen);
                Assert.Equal(App.GraphicsDevice.DisplayMode.Width, graphics.PreferredBackBufferWidth);
                foreach (string arg in new[] { "-f", "/f", "-fullscreen", "/fullscreen" })
                {
                    // The flag is reset before each argument, so each spelling must set it on its
                    // own.
                    fixture.App.IsFullScreen = false;
                    Assert.True(fixture.App.RecognisesVideoArg(arg));
                    Assert.True(fixture.App.IsFullScreen);
                }
                fixture.App.IsFullScreen = false;
                // "-fast" starts like "-f" yet must be rejected, so matching has to take the whole
                // argument.
                Assert.False(fixture.App.RecognisesVideoArg("-fast"));
                Assert.False(fixture.App.IsFullScreen);

                var video = Get<Quaronix.Flex.GameModes.VideoSettings>(App, "videoSettings");
                video.FullScreen = false;
                // FullScreen is set before Apply, and the result is read back from the device's
                // presentation parameters.
                video.Apply = true;
                Assert.False(App.GraphicsDevice.PresentationParameters.IsFullScreen);
                video.FullScreen = true;
                video.Apply = true;
                Assert.True(App.GraphicsDevice.PresentationParameters.IsFullScreen);
            });
        }
    }
}

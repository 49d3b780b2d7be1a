using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Quaronix.Flex.GameModes;
using Quaronix.Flex.Menu;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quaronix.Flex.Tests
{
    /// <summary>
    /// The desktop App as Main starts it (with -f), run on one thread of its own since the GL
    /// context belongs to the thread that made it, with a storage folder of its own.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;

        public TestApp App { get; private set; }
        public string StorageFolder { get; private set; }

        public GameFixture()
        {
            string home = Path.Combine(Path.GetTempPath(), "flex-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            StorageFolder = Path.Combine(home, "VallaRex", "Flex");
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.Start();
            Run(() =>
            {
                App = new TestApp();
                App.SetVideoArgs(new[] { "-f" });
                App.RunOneFrame();
            });
        }

        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                done.Set();
            });
            done.Wait();
            if (error != null)
            {
                error.Throw();
            }
        }

        public void Dispose()
        {
            Run(() => App.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    public class TestApp : DesktopApp
    {
        public bool IsFullScreen { get { return isFullScreen; } set { isFullScreen = value; } }

        public bool RecognisesVideoArg(string arg)
        {
            return SetVideoArg(arg);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Drives the running game frame by frame on a clock of its own, with keys held down the way
    /// MonoGame's keyboard reports them, and reads the state a player would see.
    /// </summary>
    [Collection("Game")]
    public abstract class GameTest
    {
        private static TimeSpan now = TimeSpan.FromHours(1);
        protected readonly GameFixture fixture;

        protected GameTest(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        protected App App { get { return fixture.App; } }
        protected FlexGame Flex { get { return Get<FlexGame>(App, "game"); } }
        protected ContentLoader Content { get { return Get<ContentLoader>(App, "contentLoader"); } }
        protected GameMenu Menu { get { return Get<GameMenu>(Flex, "gameMenu"); } }
        protected MenuNavigator Navigator { get { return Get<MenuNavigator>(Menu, "mainMenu"); } }
        protected Input Keyboard { get { return App.Inputs.Single(input => input.Name == "Keyboard"); } }
        protected GameMode Mode { get { return Get<GameMode>(Flex, "_mode"); } }
        protected GameInstance Instance { get { return Get<GameInstance>(Flex, "currentGameInstance"); } }
        protected Board Board { get { return Get<List<Board>>(Instance, "boards")[0]; } }

        protected void Run(Action action)
        {
            fixture.Run(action);
        }

        /// <summary>
        /// A fresh menu on the default settings, with the keyboard activated.
        /// </summary>
        protected void OnMenu()
        {
            SettingsReflector.Update(App.MenuSettings, new GameSettings());
            Menu.Reset(Content.Storage);
            Keyboard.IsActivated = true;
            Set(Flex, "_mode", GameMode.Menu);
            Frame(20);
        }

        /// <summary>
        /// Runs one frame, update and draw, with these keys down, then returns the mode.
        /// </summary>
        protected GameMode Frame(int milliseconds, params Keys[] keys)
        {
            Hold(keys);
            now += TimeSpan.FromMilliseconds(milliseconds);
            bool quit = Flex.Update(new GameTime(now, TimeSpan.FromMilliseconds(milliseconds)));
            Flex.Draw();
            return quit ? GameMode.Quit : Mode;
        }

        /// <summary>
        /// Makes MonoGame's keyboard report just these keys as down.
        /// </summary>
        protected static void Hold(params Keys[] keys)
        {
            typeof(Microsoft.Xna.Framework.Input.Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { keys.ToList() });
        }

        /// <summary>
        /// Presses and releases the keys, a frame each, and returns the mode after the press.
        /// </summary>
        protected GameMode Press(params Keys[] keys)
        {
            GameMode mode = Frame(20, keys);
            Frame(20);
            return mode;
        }

        /// <summary>
        /// Selects the menu item whose text starts with the given text and presses Ctrl (A) on it.
        /// </summary>
        protected GameMode Choose(string text, Keys key = Keys.LeftControl)
        {
            Navigator.SelectedIndex = Entry(text).Index;
            return Press(key);
        }

        protected IMenuItem Item(string text)
        {
            return Entry(text).MenuItem;
        }

        private MenuEntry Entry(string text)
        {
            return Get<List<MenuEntry>>(Navigator, "menuEntries").First(entry => !entry.IsCategory && entry.MenuItem.DisplayValue.StartsWith(text));
        }

        /// <summary>
        /// Starts a game on these settings as the tutorial items do, and begins play with a rotate.
        /// </summary>
        protected void Play(GameSettings settings)
        {
            Keyboard.IsActivated = true;
            Flex.StartGame(settings);
            Frame(20);
            Assert.Equal(GameMode.Game, Press(Keys.LeftControl));
        }

        /// <summary>
        /// A small board where one piece of one kind, unturned and of one colour, falls every 10 ms
        /// onto the given pieces; the game ends after that piece.
        /// </summary>
        protected static GameSettings Small(int width, int height, Template template, params PositionedPiece[] startPieces)
        {
            return new GameSettings
            {
                BoardSize = new Point(width, height),
                PiecesToUse = Pieces.Custom,
                CustomDropPieces = new[] { template },
                RandomFlipAndRotate = false,
                EasterEggs = false,
                NumberOfColors = 1,
                MaximumDropPieces = 1,
                BaseDropSpeed = TimeSpan.FromMilliseconds(10),
                StartPieces = startPieces,
            };
        }

        /// <summary>
        /// As Small, with pieces that fall once and then wait an hour, and no end to them.
        /// </summary>
        protected static GameSettings Still(int width, int height, Template template)
        {
            GameSettings settings = Small(width, height, template);
            settings.BaseDropSpeed = TimeSpan.FromHours(1);
            settings.MaximumDropPieces = 0;
            return settings;
        }

        protected GameMode PlayUntilEnded()
        {
            for (int frame = 0; frame < 200 && Mode != GameMode.Ended; frame++)
            {
                Frame(20);
            }
            return Mode;
        }

        protected PositionedPiece ActivePiece { get { return Get<PositionedPiece>(Board, "activePiece"); } }
        protected List<PositionedPiece> Landed { get { return Get<List<PositionedPiece>>(Board, "currentBoardPieces"); } }

        /// <summary>
        /// The cells the pieces on the board fill, as "x,y" text.
        /// </summary>
        protected static string[] Cells(IEnumerable<PositionedPiece> pieces)
        {
            return pieces.SelectMany(piece => piece.Enumerate()).Select(block => block.Location.X + "," + block.Location.Y)
                .OrderBy(cell => cell).ToArray();
        }

        /// <summary>
        /// A piece of one colour, unturned, at a place on the board.
        /// </summary>
        protected PositionedPiece Piece(int x, int y, Template template)
        {
            var generator = new OminoGenerator(new GameSettings { RandomFlipAndRotate = false, NumberOfColors = 1 }, Content);
            return new PositionedPiece(new Point(x, y), generator.Build(template));
        }

        protected static readonly Template Monomino = new Template("Monomino", 0, 0);
        protected static readonly Template VerticalDomino = new Template("Domino", 0, 0, 0, 1);

        /// <summary>
        /// The sound effects started while the action ran.
        /// </summary>
        protected static List<SoundEffect> EffectsPlayed(Action action)
        {
            var pool = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            var playing = (List<SoundEffectInstance>)pool.GetField("_playingInstances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var before = playing.ToList();
            action();
            return playing.Except(before).Select(instance => Get<SoundEffect>(instance, "_effect")).ToList();
        }

        protected static T Get<T>(object target, string name)
        {
            return (T)Field(target, name).GetValue(target);
        }

        protected static void Set(object target, string name, object value)
        {
            Field(target, name).SetValue(target, value);
        }

        /// <summary>
        /// The field of that name, private or not, on the target's type or a type it derives from.
        /// </summary>
        private static FieldInfo Field(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }
    }
}

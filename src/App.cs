/*
 * Runs the XNA game loop for a concrete subclass, which supplies the ContentLoader. The
 * constructor publishes the instance through Instance, creates the graphics manager and waits on
 * the loader's StorageReady event. Initialize creates settings, menu and sound, sizes and applies
 * the back buffer, and records the title-safe area; base.Initialize then runs LoadContent, which
 * builds the FlexGame inside that area. Until StorageReady fires, Update only polls the loader and
 * Draw only clears the screen; after that, both forward to the FlexGame and record their run time
 * in Timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quaronix.Flex.GameModes;
using Quaronix.Flex.Menu;
using Quaronix.Flex.Performance;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Quaronix.Flex
{
    public abstract class App
        : Game
    {
        private FlexGame game;
        private ContentLoader contentLoader;
        private IGameMenu gameMenu;
        private GraphicsDeviceManager graphics;
        private VideoSettings videoSettings;
        protected bool isFullScreen = false;
        private Rectangle titleSafe;
        private Rectangle bounds;

        /// <summary>
        /// Called from the App constructor, so an override runs before the subclass's own
        /// constructor body and must not rely on anything that body sets.
        /// </summary>
        protected abstract ContentLoader GetContentLoader();

        public GameSettings MenuSettings { get; set; }

        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed App.
        /// </summary>
        public static App Instance { get; private set; }

        // ReSharper disable once UnusedMember.Global
        public List<Input> Inputs { get; private set; }
        /// <summary>
        /// Filters Inputs again on each read; Inputs stays null until StorageReady has run, so this
        /// must not be read before then.
        /// </summary>
        public IEnumerable<Input> ActiveInputs { get { return Inputs.Where(input => input.IsActivated); } } 
        public SoundManager Sound { get; private set; }

        /// <summary>
        /// Stays true until StorageReady runs; Update and Draw check it so the FlexGame is neither
        /// updated nor drawn before the inputs exist.
        /// </summary>
        private bool settingUp = true;

        // Unless set, the resolution becomes the display size,
        // less 100px on width and height when not full screen
        protected Point resolution = Math.ImpossiblePoint;
        public long slowThreshold = 20000;
        
        public App()
        {
            Instance = this;
            Components.Add(new GamerServicesComponent(this));
            graphics = new GraphicsDeviceManager(this);
            videoSettings = new VideoSettings(graphics);
            contentLoader = GetContentLoader();
            // Setup finishes only when the loader raises this event, and Update keeps calling
            // CheckInitialize each frame until then.
            contentLoader.StorageReady += StorageReady;
        }

        private void StorageReady(Storage storage)
        {
            // The inputs are built before settingUp is cleared, so the first frame that reaches
            // game.Update already has them.
            SetupInputs(storage);
            settingUp = false;
        }

        protected Rectangle GetBounds()
        {
            return graphics.GraphicsDevice.Viewport.Bounds;
        }

        protected Rectangle GetTitleSafeArea()
        {
            return graphics.GraphicsDevice.Viewport.TitleSafeArea;
        }

        /// <summary>
        /// XNA runs this from base.Initialize at the end of Initialize, so titleSafe and gameMenu
        /// are already set when FlexGame is built here.
        /// </summary>
        protected override void LoadContent()
        {
            Content.RootDirectory = "Content";
            Omino.ContentLoader = contentLoader;
            
            game = new FlexGame(graphics, titleSafe, gameMenu);
            
            // FlexGame has to be constructed first because its spriteBatch is handed to the
            // loader.
            contentLoader.LoadContent(Content, titleSafe, game.spriteBatch, graphics.GraphicsDevice);

            game.LoadContent(contentLoader);
        }

        /// <summary>
        /// Takes effect only if called before Initialize, since Initialize is where isFullScreen is
        /// applied to the back buffer.
        /// </summary>
        public void SetVideoArgs(string[] args)
        {
            if (args != null)
            {
                // Joins the arguments, putting a bar before each one; for example {"-f","x"} is
                // logged as "|-f|x".
                debugMessage.AppendLine(args.Aggregate("", (left, right) => left + "|" + right));
                foreach (var arg in args)
                {
                    SetVideoArg(arg);
                }
            }
        }

        /// <summary>
        /// Returns whether the argument was recognised. The match is exact and case-sensitive, so
        /// "/F" is ignored. Overrides can accept more arguments.
        /// </summary>
        protected virtual bool SetVideoArg(string arg)
        {
            bool accounted = new[] { "/f", "-f", "/fullscreen", "-fullscreen" }.Contains(arg);
            if (accounted)
            {
                isFullScreen = true;
            }
            return accounted;
        }

        protected override void Initialize()
        {
            MenuSettings = new GameSettings();
            gameMenu = new GameMenu();
            this.Sound = new SoundManager(this.MenuSettings, this.contentLoader);

            {
                debugMessage.Append("Before - F?");
                debugMessage.Append(isFullScreen);
                debugMessage.Append("/");
                debugMessage.Append(graphics.IsFullScreen);
                debugMessage.Append(" GD.DM:");
                debugMessage.Append(graphics.GraphicsDevice.DisplayMode.Width);
                debugMessage.Append("x");
                debugMessage.Append(graphics.GraphicsDevice.DisplayMode.Height);
                debugMessage.Append(" PBB:");
                debugMessage.Append(graphics.PreferredBackBufferWidth);
                debugMessage.Append("x");
                debugMessage.Append(graphics.PreferredBackBufferHeight);
                debugMessage.AppendLine();
            }


            // Math.ImpossiblePoint marks a resolution the subclass has not set. For example, a
            // 1920x1080 display gives 1820x980 in a window and 1920x1080 in full screen.
            if (resolution == Math.ImpossiblePoint)
            {
                var pixelAdjustment = isFullScreen ? 0 : 100;
                resolution =
                   new Point(graphics.GraphicsDevice.DisplayMode.Width - pixelAdjustment, graphics.GraphicsDevice.DisplayMode.Height - pixelAdjustment);
            }

            graphics.PreferredBackBufferWidth = resolution.X;
            graphics.PreferredBackBufferHeight = resolution.Y;
            graphics.IsFullScreen = isFullScreen;
            // Applies the new size and mode before the viewport is read below, so the title-safe
            // area and the bounds match the chosen back buffer.
            graphics.ApplyChanges();

            {
                debugMessage.Append("After - F?");
                debugMessage.Append(isFullScreen);
                debugMessage.Append("/");
                debugMessage.Append(graphics.IsFullScreen);
                debugMessage.Append(" GD.DM:");
                debugMessage.Append(graphics.GraphicsDevice.DisplayMode.Width);
                debugMessage.Append("x");
                debugMessage.Append(graphics.GraphicsDevice.DisplayMode.Height);
                debugMessage.Append(" PBB:");
                debugMessage.Append(graphics.PreferredBackBufferWidth);
                debugMessage.Append("x");
                debugMessage.Append(graphics.PreferredBackBufferHeight);
                debugMessage.AppendLine();
            }

           titleSafe = GetTitleSafeArea();
           bounds = GetBounds();

            {
                debugMessage.Append("TitleSafe (");
                debugMessage.Append(graphics.GraphicsDevice.Viewport.TitleSafeArea.Left);
                debugMessage.Append(",");
                debugMessage.Append(graphics.GraphicsDevice.Viewport.TitleSafeArea.Top);
                debugMessage.Append(")-(");
                debugMessage.Append(graphics.GraphicsDevice.Viewport.TitleSafeArea.Right);
                debugMessage.Append(",");
                debugMessage.Append(graphics.GraphicsDevice.Viewport.TitleSafeArea.Bottom);
                debugMessage.Append(")=(");
                debugMessage.Append(graphics.GraphicsDevice.Viewport.TitleSafeArea.Width);
                debugMessage.Append(",");
                debugMessage.Append(graphics.GraphicsDevice.Viewport.TitleSafeArea.Height);
                debugMessage.Append(")");
            }
            // base.Initialize calls LoadContent, which reads titleSafe and gameMenu, so this call
            // must stay after those are assigned.
            base.Initialize();
        }

        private void SetupInputs(Storage storage)
        {
            // Gamepads for players One to Four sit at indices 0 to 3, and the keyboard follows at
            // index 4.
            Inputs = new List<Input>();
            for (PlayerIndex player = PlayerIndex.One; player <= PlayerIndex.Four; player++)
            {
                Inputs.Add(Input.CreateGamepad(MenuSettings, player));
            }
            Inputs.Add(Input.CreateKeyboard(MenuSettings, storage));
        }

        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// If game.Update returns true, the game ends through Exit. base.Update runs in both
        /// phases, so added components such as the gamer services keep updating, and the measured
        /// time includes them.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            {
                DateTime start = DateTime.Now;
                if (settingUp)
                {
                    contentLoader.CheckInitialize();
                }
                else if (game.Update(gameTime))
                {
                    this.Exit();
                }
                base.Update(gameTime);

                TimeSpan runTime = DateTime.Now - start;
                // Wall-clock time from DateTime.Now, stored as the latest update time and also
                // passed to SetIfLarger for the worst update time.
                Timers.Set(TimerItem.UpdateTime, runTime);
                Timers.SetIfLarger(TimerItem.WorstUpdateTime, runTime);
            }
        }

        /// <summary>
        /// Shared diagnostic text; this class only appends to it and never clears it.
        /// </summary>
        public static StringBuilder debugMessage = new StringBuilder();

        protected override void Draw(GameTime gameTime)
        {
            // Clears every frame, so the screen shows black during setup, when nothing else is
            // drawn.
            graphics.GraphicsDevice.Clear(Color.Black);

            {
                DateTime start = DateTime.Now;
                if (!settingUp)
                {
                    game.Draw();
                }

                base.Draw(gameTime);
                TimeSpan runTime = DateTime.Now - start;
                Timers.Set(TimerItem.DrawTime, runTime);
                Timers.SetIfLarger(TimerItem.WorstDrawTime, runTime);
            }
        }
    }
}

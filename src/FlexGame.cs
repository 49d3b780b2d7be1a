/*
 * Runs the top-level screen state machine. Each frame, Update first polls inputs that are not yet
 * activated through a controller that never changes mode. It then dispatches on the current
 * GameMode to a handler that combines the activated inputs into one InputState and asks a
 * controller, the menu or the running GameInstance for the next mode. Draw dispatches on the same
 * mode after painting a gradient and, while a game exists, its background. Every mode change goes
 * through the Mode setter, which keeps one previous mode for GoBack. LoadContent must run before
 * the first Draw, because drawing reads the content loader it stores.
 */
using Quaronix.Flex;
using Quaronix.Flex.GameModes;
using Quaronix.Flex.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Quaronix.Flex
{
    public class FlexGame
    {
        /// <summary>
        /// _mode is the current screen and previousMode is the one screen GoBack restores, so only
        /// a single level of return is kept.
        /// </summary>
        GameMode _mode;
        GameMode previousMode;

        private GameMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // GoBack restores the saved mode without updating the saved one, and NoAction
                // leaves both untouched. Any other value, even the current mode, first saves the
                // current mode. Example: going from Paused to Help saves Paused, and a later
                // GoBack returns to Paused.
                switch (value)
                {
                    case GameMode.GoBack:
                        _mode = previousMode;
                        break;
                    case GameMode.NoAction:
                        break;
                    default:
                        previousMode = _mode;
                        _mode = value;
                        break;
                }
            }
        }

        public FlexGame(GraphicsDeviceManager graphics, Rectangle titleSafe, IGameMenu gameMenu)
        {
            // The draw area comes from the preferred back buffer size at construction and is not
            // refreshed if that size changes later.
            this.backBufferArea = new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            this.gameMenu = gameMenu;
            this.titleSafe = titleSafe;
            this.graphics = graphics;
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);

            // One controller per screen is created here and reused on every frame that screen is
            // active.
            activationController = new ActivationController();
            controllerController = new ControllerController();
            pauseController = new PauseController();
            quitController = new QuitController();
            endController = new EndController();
            helpController = new HelpController();
            startedController = new StartedController();
            messageController = new MessageController();
            // Start on the Press [START] screen; previousMode receives the default value _mode
            // held before this.
            Mode = GameMode.Controller;
        }

        public void LoadContent(ContentLoader contentLoader)
        {
            // The menu receives the shared SpriteBatch and the title-safe area, and the Game
            // back-reference is set last.
            gameMenu.LoadContent(spriteBatch, titleSafe, contentLoader);
            this.contentLoader = contentLoader;
            App.Instance.Sound.PlayMusic();
            // Replaces any existing handlers with a single entry under the key "Music" that calls
            // PlayMusic again.
            gameMenu.SettingsEvents = new Dictionary<string, Action<object>>
            {
                { "Music", (settings) => App.Instance.Sound.PlayMusic() }
            };
            gameMenu.Game = this;
        }

        public void Draw()
        {            
            // Begin with no arguments uses deferred sorting, so sprites appear in call order and
            // the layer depth of 1 given to the gradient has no effect. The gradient is drawn
            // first so it sits behind everything.
            spriteBatch.Begin();

            spriteBatch.Draw(contentLoader.VerticalGradient, backBufferArea, null, contentLoader.GradientBaseColor, 0f, Vector2.Zero, SpriteEffects.None, 1f);

            // The game background is painted in every mode while an instance exists, including
            // under the Quitting and Help screens.
            if (currentGameInstance != null)
            {
                currentGameInstance.DrawBackground(backBufferArea);
            }
            switch (Mode)
            {
                case GameMode.Controller:
                    DrawController();
                    break;
                case GameMode.Menu:
                    DrawMenu();
                    break;
                case GameMode.Quitting:
                    DrawQuitting();
                    break;
                case GameMode.Help:
                    DrawHelp(false);
                    break;
                case GameMode.KeyboardHelp:
                    DrawHelp(true);
                    break;
                // These play-related modes are drawn by the game instance, which receives the
                // mode; they rely on currentGameInstance being set.
                case GameMode.Game:
                case GameMode.Paused:
                case GameMode.Started:
                case GameMode.Message:
                case GameMode.Ended:
                    currentGameInstance.Draw(Mode);
                    break;
                case GameMode.Quit:
                    break;
                default:
                    throw new NotImplementedException(string.Format("Game.Draw does not support mode {0}", Mode));
            }

            spriteBatch.End();
        }

        private void DrawQuitting()
        {
            contentLoader.Text.MiddleText("[BACK]: Return to game. [START]: Main Menu. [Y]: Help.");
        }

        private void DrawController()
        {
            gameMenu.DrawTitle();
            contentLoader.Text.MiddleText("Press [START].");
        }

        private void DrawMenu()
        {
            gameMenu.DrawOptions();
            gameMenu.DrawTitle();
        }

        public void DrawHelp(bool isKeyboard)
        {
            if (isKeyboard)
            {
                contentLoader.Text.MiddleText("Keyboard Controls:\r\n\r\n<Arrow Keys> = Move piece\r\n<Ctrl>, <Enter> = Rotate clockwise\r\n<Shift>, <Alt> = Rotate counter clockwise\r\n<Tilde / Backquote>, <Backslash / Pipe> = Flip piece\r\n\r\n<Space Bar> = Quick Drop\r\n<Caps Lock>, <Backspace> = Store Piece\r\n\r\n<P> = Start / Pause game\r\n<Escape> = Exit");
            }
            else
            {
                contentLoader.DrawHowToPlay();
            }
        }

        /// <summary>
        /// Returns true only in Quit mode, telling the caller to exit; every other handled mode
        /// returns false. Activation polling runs before the dispatch, so it sees the mode left by
        /// the previous frame.
        /// </summary>
        public bool Update(GameTime gameTime)
        {
            UpdateActivated(gameTime);
            switch (Mode)
            {
                case GameMode.Controller:
                    UpdateController(gameTime);
                    break;
                case GameMode.Menu:
                    UpdateMenu(gameTime);
                    break;
                case GameMode.Started:
                    UpdateStarted(gameTime);
                    break;
                case GameMode.Message:
                    UpdateMessage(gameTime);
                    break;
                case GameMode.Game:
                    UpdateGame(gameTime);
                    break;
                case GameMode.Paused:
                    UpdatePaused(gameTime);
                    break;
                case GameMode.Quitting:
                    UpdateQuitting(gameTime);
                    break;
                case GameMode.Ended:
                    UpdateEnded(gameTime);
                    break;
                case GameMode.Help:
                case GameMode.KeyboardHelp:
                    UpdateHelp(gameTime);
                    break;
                case GameMode.Quit:
                    return true;
                default:
                    throw new NotImplementedException(string.Format("Update does not yet support game mode {0}", Mode));
            }
            return false;
        }

        /// <summary>
        /// ActivationController maps every action to NoAction, so this pass updates the unactivated
        /// inputs without changing the screen.
        /// </summary>
        private void UpdateActivated(GameTime gameTime)
        {
            ProcessActions(activationController, gameTime, true);
        }

        /// <summary>
        /// Each selected input is updated and turned into an InputState, and the results are
        /// combined into one before the controller sees them.
        /// </summary>
        private void ProcessActions(IControllable controllable, GameTime gameTime, bool activationContext)
        {
            var results = new List<Input.InputState>();

            // The XOR splits inputs into two disjoint sets. With activationContext true, only
            // inputs whose IsActivated is false are read; with false, only activated ones are
            // read. Calling this twice per frame therefore never reads an input twice.
            foreach (var input in App.Instance.Inputs.Where(input => input.IsActivated ^ activationContext))
            {
                input.UpdateState();
                var result = input.CalculateInputState(gameTime);
                results.Add(result);
            }
            var inputState = Input.InputState.Combine(results);
            {
                GameMode newMode;

                // A MessageException becomes Message mode, with its text handed to the current
                // game instance, which must exist at that point.
                try
                {
                    newMode = controllable.ProcessInputState(inputState);
                }
                catch (MessageException ex)
                {
                    currentGameInstance.PlayerMessage = ex.Message;
                    newMode = GameMode.Message;
                }


                // The instance is built before the mode changes, so Started mode finds it;
                // StartGame also sets Mode to Started itself.
                if (Mode == GameMode.Menu && newMode == GameMode.Started)
                {
                    StartGame();
                }

                // Leaving any non-menu screen for the menu discards the game. Returning from
                // Quitting or Ended therefore starts fresh, and Draw stops painting the game
                // background.
                if (Mode != GameMode.Menu && newMode == GameMode.Menu)
                {
                    currentGameInstance = null;
                }

                // NoAction and GoBack are interpreted by the Mode setter, so controllers can
                // return them directly.
                Mode = newMode;
            }
        }

        private void UpdateGame(GameTime gameTime)
        {
            // During play the game instance alone decides the next mode; no controller is
            // consulted.
            Mode = currentGameInstance.UpdateGame(gameTime);
        }

        private void UpdateHelp(GameTime gameTime)
        {
            ProcessActions(helpController, gameTime, false);
        }

        private void UpdateController(GameTime gameTime)
        {
            // Any active input leaves the title screen for the menu, whichever button it is, and
            // the menu is still updated on the same frame.
            if (App.Instance.ActiveInputs.Any())
            {
                Mode = GameMode.Menu;
            }

            gameMenu.Update(gameTime);
        }

        private void UpdateMenu(GameTime gameTime)
        {
            ProcessActions(gameMenu, gameTime, false);
            gameMenu.Update(gameTime);
        }

        private void UpdateStarted(GameTime gameTime)
        {
            ProcessActions(startedController, gameTime, false);
        }

        private void UpdateMessage(GameTime gameTime)
        {
            // Input can dismiss the message while the game instance keeps updating underneath. The
            // mode the instance returns is discarded, so only the message controller can leave
            // this screen.
            ProcessActions(messageController, gameTime, false);
            currentGameInstance.UpdateGame(gameTime);
        }

        private void UpdatePaused(GameTime gameTime)
        {
            ProcessActions(pauseController, gameTime, false);
        }

        private void UpdateQuitting(GameTime gameTime)
        {
            ProcessActions(quitController, gameTime, false);
        }

        private void UpdateEnded(GameTime gameTime)
        {
            ProcessActions(endController, gameTime, false);
        }

        public void StartGame()
        {
            StartGame(App.Instance.MenuSettings);
        }
        /// <summary>
        /// Replaces any running instance and switches to Started, saving the prior mode for GoBack.
        /// </summary>
        public void StartGame(GameSettings settings)
        {
            currentGameInstance = new GameInstance(settings, contentLoader, titleSafe, backBufferArea, spriteBatch);
            Mode = GameMode.Started;
        }

        Rectangle titleSafe;
        Rectangle backBufferArea;
        internal SpriteBatch spriteBatch;
        GraphicsDeviceManager graphics;
        ContentLoader contentLoader;
        IGameMenu gameMenu;
        IControllable activationController;
        IControllable controllerController;
        IControllable pauseController;
        IControllable helpController;
        IControllable startedController;
        IControllable messageController;
        IControllable quitController;
        IControllable endController;
        /// <summary>
        /// Null outside a game: it is set by StartGame and cleared when ProcessActions moves to the
        /// menu from another screen.
        /// </summary>
        GameInstance currentGameInstance;

        #region Controllers

        /// <summary>
        /// Each nested controller supplies only the mapping from action to mode, where NoAction
        /// keeps the screen and GoBack returns to the previous one; this one maps every action to
        /// NoAction.
        /// </summary>
        class ActivationController : Controllable
        {
            protected override GameMode ProcessAction(GameAction action)
            {
                return GameMode.NoAction;
            }
        }
        class ControllerController : Controllable
        {
            protected override GameMode ProcessAction(GameAction action)
            {
                if (action == GameAction.Pause)
                {
                    return GameMode.Menu;
                }
                else
                {
                    return GameMode.NoAction;
                }
            }
        }
        /// <summary>
        /// Pause or Menu resumes play, and QuickDrop opens help, from which GoBack leads back to
        /// Paused.
        /// </summary>
        class PauseController : Controllable
        {
            protected override GameMode ProcessAction(GameAction action)
            {
                switch (action)
                {
                    case GameAction.Pause:
                    case GameAction.Menu:
                        return GameMode.Game;
                    case GameAction.QuickDrop:
                        return GameMode.Help;
                    default:
                        return GameMode.NoAction;
                }
            }
        }
        /// <summary>
        /// Pause abandons the game for the menu, Menu resumes play, and QuickDrop opens help.
        /// </summary>
        class QuitController : Controllable
        {
            protected override GameMode ProcessAction(GameAction action)
            {
                switch (action)
                {
                    case GameAction.Pause:
                        return GameMode.Menu;
                    case GameAction.Menu:
                        return GameMode.Game;
                    case GameAction.QuickDrop:
                        return GameMode.Help;
                    default:
                        return GameMode.NoAction;
                }
            }
        }
        /// <summary>
        /// Both Pause and Menu leave the finished game for the menu, which also discards the game
        /// instance.
        /// </summary>
        class EndController : Controllable
        {
            protected override GameMode ProcessAction(GameAction action)
            {
                switch (action)
                {
                    case GameAction.Pause:
                        return GameMode.Menu;
                    case GameAction.Menu:
                        return GameMode.Menu;
                    default:
                        return GameMode.NoAction;
                }
            }
        }
        /// <summary>
        /// Before play begins, a rotation or Pause starts it, Store or Menu returns to the menu,
        /// and QuickDrop opens help.
        /// </summary>
        class StartedController : Controllable
        {
            protected override GameMode ProcessAction(GameAction action)
            {
                switch (action)
                {
                    case GameAction.Clockwise:
                    case GameAction.CounterClockwise:
                    case GameAction.Pause:
                        return GameMode.Game;
                    case GameAction.Store:
                    case GameAction.Menu:
                        return GameMode.Menu;
                    case GameAction.QuickDrop:
                        return GameMode.Help;
                    default:
                        return GameMode.NoAction;
                }
            }
        }
        /// <summary>
        /// Any of these six actions dismisses the message and resumes play; other actions leave the
        /// message shown.
        /// </summary>
        class MessageController : Controllable
        {
            protected override GameMode ProcessAction(GameAction action)
            {
                switch (action)
                {
                    case GameAction.Clockwise:
                    case GameAction.CounterClockwise:
                    case GameAction.QuickDrop:
                    case GameAction.Store:
                    case GameAction.Pause:
                    case GameAction.Menu:
                        return GameMode.Game;
                    default:
                        return GameMode.NoAction;
                }
            }
        }
        /// <summary>
        /// Every action it receives returns, through GoBack in the Mode setter, to the screen that
        /// opened help.
        /// </summary>
        class HelpController : Controllable
        {
            protected override GameMode ProcessAction(GameAction action)
            {
                return GameMode.GoBack;
            }
        }

        #endregion
    }
}

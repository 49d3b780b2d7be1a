/*
 * Loads and holds the game's shared assets: nine block textures, overlay textures, sound effects,
 * songs and fonts, along with a UI scale and font chosen from the viewport size. LoadContent must
 * run before anything else here is used, because the how-to-play panel and the TextManager it
 * builds read the content manager, fonts and textures it assigns. Subclasses add their own assets
 * through LoadSpecificContent. Separately, CheckInitialize starts an asynchronous storage device
 * selection through the Guide, prompts again with a message box while no connected device is
 * chosen, and raises StorageReady once one is.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using xnadevelopment.WhatButtonWasThat;

namespace Quaronix.Flex
{
    public abstract class ContentLoader
    {
        public void LoadContent(ContentManager contentManager, Rectangle titleSafe, SpriteBatch spriteBatch, GraphicsDevice graphics)
        {
            // Manager must be assigned first, because InitializeHowToPlay below passes it to
            // HowToPlay.
            Manager = contentManager;
            SpriteBatch = spriteBatch;

            // The index selects the colour, with 0 for Red through 8 for Gray.
            ComplexBlockImages = new Texture2D[9];
            ComplexBlockImages[0] = contentManager.Load<Texture2D>("Blocks/Red");
            ComplexBlockImages[1] = contentManager.Load<Texture2D>("Blocks/Blue");
            ComplexBlockImages[2] = contentManager.Load<Texture2D>("Blocks/Green");
            ComplexBlockImages[3] = contentManager.Load<Texture2D>("Blocks/Orange");
            ComplexBlockImages[4] = contentManager.Load<Texture2D>("Blocks/Purple");
            ComplexBlockImages[5] = contentManager.Load<Texture2D>("Blocks/Yellow");
            ComplexBlockImages[6] = contentManager.Load<Texture2D>("Blocks/White");
            ComplexBlockImages[7] = contentManager.Load<Texture2D>("Blocks/Brown");
            ComplexBlockImages[8] = contentManager.Load<Texture2D>("Blocks/Gray");

            Glue = contentManager.Load<Texture2D>("glue");
            SolidTexture = contentManager.Load<Texture2D>("solid");
            VerticalGradient = contentManager.Load<Texture2D>("Half");
            XGradient = contentManager.Load<Texture2D>("X");

            LoseGameEffect = contentManager.Load<SoundEffect>("gulp");
            LandingEffect = contentManager.Load<SoundEffect>("thud");
            FailedEffect = contentManager.Load<SoundEffect>("grunt");
            ActionEffect = contentManager.Load<SoundEffect>("bip");
            CompleteEffect = contentManager.Load<SoundEffect>("chomp");

            ClearMusic = contentManager.Load<Song>("Hallelujah");
            BackgroundMusic = contentManager.Load<Song>("Flex");
            BackgroundMusicLoop = contentManager.Load<Song>("FlexLoop");

            ButtonFont = contentManager.Load<SpriteFont>("xboxControllerSpriteFont");

            // Low resolution wins when either side is small: 1024x768 gives UiScale .667 and the
            // lowres font, and 1920x600 is also low because its height is under 700. High
            // resolution needs both sides large, so 1920x1080 gives 1.5, but 1920x800 falls
            // through to the default branch with scale 1.
            if (graphics.Viewport.Width < 1200 || graphics.Viewport.Height < 700)
            {
                UiScale = .667F;
                Font = contentManager.Load<SpriteFont>("lowres");
                InitializeHowToPlay(titleSafe, Font, .5f);
            }
            else if (graphics.Viewport.Width > 1800 && graphics.Viewport.Height > 900)
            {
                UiScale = 1.5F;
                Font = contentManager.Load<SpriteFont>("highres");
                // In this branch Font becomes the highres font, but the how-to-play panel still
                // uses the default font.
                InitializeHowToPlay(titleSafe, contentManager.Load<SpriteFont>("default"), 1f);
            }
            else
            {
                UiScale = 1F;
                Font = contentManager.Load<SpriteFont>("default");
                InitializeHowToPlay(titleSafe, Font, 1f);
            }

            // Subclass content loads after all base assets, and InitializeText comes last because
            // the TextManager takes the textures and fonts assigned above.
            LoadSpecificContent();
            InitializeText(titleSafe, spriteBatch);
        }

        protected virtual void LoadSpecificContent()
        {
        }

        #region Storage

        public event Action<Storage> StorageReady;
        /// <summary>
        /// The storage selector starts at most once. beganInitialization stays false when the Guide
        /// is already visible or throws GuideAlreadyVisibleException, so a later call retries; once
        /// it is true, further calls do nothing.
        /// </summary>
        internal void CheckInitialize()
        {
            if (!beganInitialization)
            {
                try { beganInitialization = InitializeStorageDevice(); }
                catch (GuideAlreadyVisibleException) { beganInitialization = false; }
            }
        }

        bool InitializeStorageDevice()
        {
            if (Guide.IsVisible)
                return false;

            // The selector runs asynchronously and delivers its result to
            // GetStorageDeviceFromStorageDeviceSelector; returning false above instead leaves a
            // retry to CheckInitialize.
            StorageDevice.BeginShowSelector(GetStorageDeviceFromStorageDeviceSelector, null);
            return true;
        }

        void GetStorageDeviceFromStorageDeviceSelector(IAsyncResult ar)
        {
            StorageDevice device = StorageDevice.EndShowSelector(ar);
            Storage = new Storage(device);

            // A null or disconnected device brings up a one-button prompt; otherwise the device
            // goes to the StorageReady handlers.
            if (device == null || !device.IsConnected)
            {
                while (Guide.IsVisible);

                Guide.BeginShowMessageBox(
                    "A storage device must be selected.",
                    "This game requires a storage device. Don't worry, it doesn't take up much space.",
                    new[] { "Try Again" }, 0, MessageBoxIcon.Warning,
                    CheckTryAgainResponseFromMessageBoxSelector,
                    null);
            }
            else
            {
                // Copying the event to a local first means an unsubscribe between the null check
                // and the call cannot leave a null delegate to invoke.
                var handle = StorageReady;
                if (handle != null)
                    handle(Storage);
            }
        }

        void CheckTryAgainResponseFromMessageBoxSelector(IAsyncResult ar)
        {
            // Index 0 is the only button, Try Again. Any other result, such as a dismissed box
            // returning null, ends the prompt without reopening the selector.
            if (Guide.EndShowMessageBox(ar) != 0)
                return;

            InitializeStorageDevice();
        }

        public Storage Storage { get; set; }
        #endregion

        #region Text
        private void InitializeText(Rectangle titleSafe, SpriteBatch spritebatch)
        {
            Text = new TextManager(titleSafe, spritebatch, SolidTexture, XGradient, VerticalGradient, Font, ButtonFont, Manager);
        }

        /// <summary>
        /// Builds a new dark green colour on each read.
        /// </summary>
        public Color GradientBaseColor
        {
            get { return new Color(0, 25, 0); }
        }
        #endregion

        #region How To Play
        private void InitializeHowToPlay(Rectangle titleSafe, SpriteFont font, float scale)
        {
            HowToPlay = new HowToPlay(font, Manager, scale);
            HowToPlay.TextColor = Color.Black;

            HowToPlay.DPadText = "Move piece";
            HowToPlay.YButtonText = "Quick drop piece";
            HowToPlay.XButtonText = "Rotate counter clockwise";
            HowToPlay.BButtonText = "Store piece";
            HowToPlay.AButtonText = "Rotate clockwise";
            HowToPlay.LeftShoulderText = "Flip piece";
            HowToPlay.RightShoulderText = "Flip piece";
            HowToPlay.StartButtonText = "Start / Pause game";
            HowToPlay.BackButtonText = "Exit";
            HowToPlay.LeftThumbStickText =  "Change rotation axis";
            HowToPlay.RightThumbStickText = "Fast move piece"; 
            // The leading spaces and line break lay out the two-line trigger label, and the right
            // trigger reuses the same text.
            HowToPlay.LeftTriggerText = "                  Slide next piece\r\n(Both) Allow pre-rotate of next piece";
            HowToPlay.RightTriggerText = HowToPlay.LeftTriggerText;

            // Centres the panel in the title-safe area. With titleSafe at (64,36) sized 1152x648
            // and an 800x500 panel, location is (64+176, 36+74) = (240,110), and offsetting the
            // origin-based rectangle gives (240,110,800,500).
            var location = new Point(((titleSafe.Width - HowToPlay.Size.X) / 2) + titleSafe.X, ((titleSafe.Height - HowToPlay.Size.Y) / 2) + titleSafe.Y);
            HowToPlay.mViewport = location;
            controllerRectangle = new Rectangle();
            controllerRectangle.Width = HowToPlay.Size.X;
            controllerRectangle.Height = HowToPlay.Size.Y;
            controllerRectangle.Offset(location);
        }

        public void DrawHowToPlay()
        {
            // The solid texture, drawn untinted, fills the panel's centred rectangle as a backdrop
            // before the controller diagram draws on top.
            SpriteBatch.Draw(SolidTexture, controllerRectangle, Color.White);
            HowToPlay.Draw(SpriteBatch);
        }

        #endregion

        private bool beganInitialization = false;

        #region textures

        Rectangle controllerRectangle;

        /// <summary>
        /// Holds .667, 1 or 1.5, set by LoadContent from the viewport size.
        /// </summary>
        public float UiScale
        {
            get;
            private set;
        }

        private ContentManager Manager
        {
            get;
            set;
        }

      public SpriteFont Font
        {
            get;
            private set;
        }

        SpriteBatch SpriteBatch
        {
            get;
            set;
        }

        SpriteFont ButtonFont
        {
            get;
            set;
        }

        public TextManager Text
        {
            get;
            set;
        }

        public HowToPlay HowToPlay
        {
            get;
            set;
        }

       public Texture2D SolidTexture
        {
            get;
            private set;
        }

        public Texture2D SimpleBlockTexture
        {
            get;
            private set;
        }

        public Texture2D[] ComplexBlockImages
        {
            get;
            private set;
        }

        public Texture2D Glue
        {
            get;
            private set;
        }

        public Texture2D VerticalGradient
        {
            get;
            private set;
        }

        public Texture2D XGradient
        {
            get;
            private set;
        }

        #endregion

        #region Sounds

        public SoundEffect LandingEffect
        {
            get;
            private set;
        }

        public SoundEffect ActionEffect
        {
            get;
            private set;
        }

        public SoundEffect FailedEffect
        {
            get;
            private set;
        }

        public SoundEffect CompleteEffect
        {
            get;
            private set;
        }

        public SoundEffect LoseGameEffect
        {
            get;
            private set;
        }

        /// <summary>
        /// Songs stay null until LoadContent assigns them.
        /// </summary>
        public Song ClearMusic
        {
            get;
            private set;
        }

        public Song BackgroundMusic
        {
            get;
            private set;
        }

        public Song BackgroundMusicLoop
        {
            get;
            private set;
        }
        #endregion
    }
}

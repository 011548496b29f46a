/*
 * Screens sit in a list whose last element is the top of the stack. Update walks a copy of that
 * list from the end, telling each screen whether a screen above it has taken the input or covers
 * it. Draw walks the list from the start and skips hidden screens. AddScreen and RemoveScreen load
 * and unload a screen's content only after Initialize has run; before that, this component's
 * LoadContent loads every screen already added, so screens can be added at startup. Input is
 * polled once a frame and handed to at most one screen: the first active or transitioning-on
 * screen met from the top, and to none while the game window is inactive.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace AvatarRailPanic
{
    /// <summary>
    /// Keeps the stack of screens, updates them from the top down and draws them from the bottom
    /// up, and holds what the screens share: the sprite batch, fonts, audio, music, options and
    /// the hi-score table.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        List<GameScreen> screens = new List<GameScreen>();
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        InputState input = new InputState();

        ContentManager content;
        SpriteBatch spriteBatch;
        Texture2D blankTexture;
        AudioObjects audioObjects;

        /// <summary>
        /// Set after base.Initialize, which has already run LoadContent; from then on AddScreen and
        /// RemoveScreen load and unload each screen's content themselves.
        /// </summary>
        bool isInitialized;

        public SpriteFont font;
        public SpriteFont fontTitle;
        public SpriteFont fontSmall;
        public SpriteFont fontBig;
        public SpriteFont fontPoints;
        public SpriteFont fontMessageBox;
        public Texture2D texItem;

        public Music music;
        public bool musicFadeOut;
        public float userOptionsVolMusic = 1;
        public float userOptionsVolSoundFx = 1;

        public PlayerIndex playerIndex;
        public StorageDevice storageDevice;
        public HiScoreData[] hiScores;

        public ScreenManager(Game game, GraphicsDeviceManager graphics, AudioObjects audio)
            : base(game)
        {
            audioObjects = audio;
            // Without an audio engine, music stays null.
            if (audio.audioEngine != null)
                music = new Music(audio);
        }

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public AudioObjects AudioObjects
        {
            get { return audioObjects; }
        }

        public override void Initialize()
        {
            base.Initialize();

            isInitialized = true;
        }

        protected override void LoadContent()
        {
            content = new ContentManager(Game.Services, "Content");

            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Fonts/menu");
            fontTitle = content.Load<SpriteFont>("Fonts/title");
            fontSmall = content.Load<SpriteFont>("Fonts/small");
            fontBig = content.Load<SpriteFont>("Fonts/big");
            fontPoints = content.Load<SpriteFont>("Fonts/points");
            fontMessageBox = content.Load<SpriteFont>("Fonts/message_box");
            texItem = content.Load<Texture2D>("Textures/item");
            // A 1x1 white texture, which FadeBackBufferToBlack stretches over the viewport and
            // tints.
            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new[] { Color.White });

            // Screens added before Initialize had their LoadContent put off until here.
            foreach (GameScreen screen in screens)
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            content.Unload();

            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        public override void Update(GameTime gameTime)
        {
            input.Update();

            // A copy, so that screens can add or remove screens while they update.
            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            // An inactive window counts as focus held elsewhere, so no screen gets HandleInput
            // that frame.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                // Taking from the end updates the top screen first, so the focus and cover flags
                // are settled before the screens beneath it see them.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Example: a popup menu over gameplay, both active. The popup takes the input and,
                // being a popup, leaves coveredByOtherScreen false, so gameplay is then updated
                // uncovered but with otherScreenHasFocus true. Hidden or transitioning-off screens
                // change neither flag.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    // Only the topmost active screen handles input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input, gameTime);

                        otherScreenHasFocus = true;
                    }

                    // A popup leaves the screens beneath it uncovered.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Iterates a copy, so a screen's Draw can add or remove screens without breaking the
            // loop.
            foreach (GameScreen screen in screens.ToArray())
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }
        }

        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // Before the device is ready, LoadContent of this component loads the screen.
            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
        }

        public void RemoveScreen(GameScreen screen)
        {
            // Before Initialize nothing of the screen was loaded, so there is nothing to unload or
            // release.
            if (isInitialized)
            {
                screen.UnloadContent();
                screen.Release();
            }

            screens.Remove(screen);
            // Also dropped from this frame's update copy, so a screen removed by one above it gets
            // no Update this frame.
            screensToUpdate.Remove(screen);
        }

        public GameScreen[] GetScreens()
        {
            // A copy: changing the returned array leaves the stack as it is.
            return screens.ToArray();
        }

        /// <summary>
        /// Draws a black rectangle over the whole back buffer, with alpha from 0 to 1.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();
            // Example: alpha 0.5 scales black to half opacity and darkens the frame by half; alpha
            // 0 leaves it unchanged.
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * alpha);
            spriteBatch.End();
        }
    }
}

/*
 * Runs the title menu: builds the menu entries, starts the title music, and on each frame eases a
 * static camera and a title logo toward resting positions before the base menu is drawn. Selecting
 * an entry either adds another screen to the screen manager or, for Play, fades the music and
 * loads gameplay through the loading screen. Draw stores the last frame's elapsed milliseconds in
 * time, and the exit confirmation later passes that value to the music fade. Trial mode decides
 * whether an Unlock entry appears; Draw removes it and resets the layout once the game is no
 * longer in trial mode.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarRailPanic
{
    class MainMenuScreen : MenuScreen
    {
        BaseModel mainMenu;
        Camera camera;
        ContentManager content;
        SpriteBatch spriteBatch;
        Texture2D texTitleLogo;
        float time;

        /// <summary>
        /// Top-centre of the logo in pixels; titleSetPositionFillIn stays false until the first
        /// Draw gives it a start point far above the screen.
        /// </summary>
        Vector2 posTitle;
        bool titleSetPositionFillIn = false;

        /// <summary>
        /// Kept as a field so Draw can find and remove this entry after trial mode ends.
        /// </summary>
        MenuEntry entryUnlock;

        public MainMenuScreen()
            : base(Strings.MainMenu)
        {
            menuTitleVisible = false;
            boxEntries = true;
            boxEntriesWidth = 460;
            boxEntriesOffsetY = 10;
            boxEntriesAlphaFactor = 3f;
            leadingFactor = 1.1f;
            menuEntryScaleSelected = 1f;

            MenuEntry playGameMenuEntry = new MenuEntry(Strings.menuPlay);
            MenuEntry hiScoresMenuEntry = new MenuEntry(Strings.menuHiScores);
            MenuEntry optionsMenuEntry = new MenuEntry(Strings.menuOptions);
            MenuEntry creditsMenuEntry = new MenuEntry(Strings.menuCredits);
            MenuEntry exitMenuEntry = new MenuEntry(Strings.menuExit);
            entryUnlock = new MenuEntry(Strings.menuUnlockFullGame);

            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            exitMenuEntry.Selected += OnCancel;
            hiScoresMenuEntry.Selected += HiScoresMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            entryUnlock.Selected += UnlockMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;

            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(hiScoresMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
            // Unlock is added only in trial mode and sits between Credits and Exit.
            if (Guide.IsTrialMode)
            {
                MenuEntries.Add(entryUnlock);
            }
            MenuEntries.Add(exitMenuEntry);

            TransitionOnTime = TimeSpan.FromSeconds(1.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.8);

            // Entries begin at y 320 in trial mode and at 350 otherwise; Draw reapplies these same
            // values on every frame.
            if (Guide.IsTrialMode)
            {
                positionEntry = new Vector2(0.5f, 320);
            }
            else
            {
                positionEntry = new Vector2(0.5f, 350);
            }
            titleSetPositionFillIn = false;
        }

        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            bool trialMode = Guide.IsTrialMode;
            spriteBatch = new SpriteBatch(ScreenManager.GraphicsDevice);

            camera = new Camera(ScreenManager.GraphicsDevice.Viewport);
            // The camera starts at (0, 200, -2500) looking at (0, 350, 0), with a 45-degree field
            // of view and clip planes at 1 and 100000; Draw then moves it toward (0, 400, -1000).
            camera.Add("CamMenu", new Vector3(0, 200, -2500), new Vector3(0, 350, 0), MathHelper.ToRadians(45), 1f, 100000f);
            camera.Set("CamMenu");
            camera.MotionBlend = false;
            camera.Type = CameraType.Static;

            mainMenu = null;

            texTitleLogo = content.Load<Texture2D>("Textures/title_logo");

            // The sound effect volume and the title music level both come from the user's options
            // stored on the screen manager.
            ScreenManager.AudioObjects.audioEngine.GetCategory("Default").SetVolume(ScreenManager.userOptionsVolSoundFx);
            ScreenManager.music.Play("ARP_Title", ScreenManager.userOptionsVolMusic);
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        #region IDisposable implementation

        /// <summary>
        /// Disposes this screen.
        /// </summary>
        /// <remarks>
        /// Release() is called on each screen within the same Microsoft.Xna.Framework.Game lifetime.
        /// </remarks>
        public override void Release()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this screen.
        /// </summary>
        /// <param name="disposing">
        /// True if Managed resources should be released.
        /// </param>
        /// <remarks>
        /// Uses the Disiposal Dispose Pattern as given at msdn.microsoft.com/en-us/library/b1yfkh5e(VS.80).aspx
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed objects are released: the camera reference is simply dropped, and each
            // disposed field is set to null so a repeat call does nothing.
            if (disposing)
            {
                if (mainMenu != null)
                {
                    mainMenu.Dispose();
                    mainMenu = null;
                }

                camera = null;

                if (spriteBatch != null)
                {
                    spriteBatch.Dispose();
                    spriteBatch = null;
                }
                if (texTitleLogo != null)
                {
                    texTitleLogo.Dispose();
                    texTitleLogo = null;
                }
            }
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The player who chose Play is stored on the screen manager and handed to the loading
            // screen as the controlling player; the music fade starts before the gameplay screen
            // is loaded.
            ScreenManager.playerIndex = e.PlayerIndex;
            ScreenManager.musicFadeOut = true;
            ScreenManager.music.StartFadeOut(0.001f, ScreenManager.userOptionsVolMusic);
            LoadingScreen.Load(ScreenManager, true, ScreenManager.playerIndex, new GameplayScreen());
        }

        void HiScoresMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, null, new HiScoresMenuScreen(-1));
        }

        /// <summary>
        /// Credits and Options are added on top of this screen without a controlling player, while
        /// Unlock passes on the player who selected it.
        /// </summary>
        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsMenuScreen(), null);
        }

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), null);
        }

        void UnlockMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new UnlockFullGameMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the sample.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // The Exit entry is wired to OnCancel; the game only exits once the confirmation
            // screen raises Accepted.
            ExitScreen confirmExitMessageBox = new ExitScreen();
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }

        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // time holds the elapsed milliseconds of the last drawn frame, as stored by Draw.
            ScreenManager.music.FadeOutAndStop(time, 1f/1000000f, ScreenManager.userOptionsVolMusic);
            ScreenManager.Game.Exit();
        }

        #endregion

        public override void Draw(GameTime gameTime)
        {
            // The elapsed milliseconds of this frame drive every easing step below, so their speed
            // follows the frame rate.
            time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            Viewport vp = ScreenManager.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = vp.TitleSafeArea;

            camera.Update(gameTime);

            Matrix view = camera.GetView();
            Matrix projection = camera.GetProjection();

            if (mainMenu != null)
            {
                mainMenu.alpha = (float)TransitionAlpha / 255;
                mainMenu.RotationMatrix = Matrix.CreateRotationY(mainMenu.rotationY += time * 0.00006f);
            }

            // On each frame the camera covers the fraction time/800 of the remaining distance to
            // (0, 400, -1000). At about 16.7 ms per frame that is roughly 2 percent, so the camera
            // glides in and slows as it nears the target.
            camera.Position = Vector3.Lerp(camera.Position, new Vector3(0, 400, -1000), time / 800f);

            if (mainMenu != null)
            {
                BlendState stateBlend = ScreenManager.GraphicsDevice.BlendState;
                ScreenManager.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                mainMenu.Draw(ScreenManager.GraphicsDevice.Viewport.AspectRatio, view, projection);
                ScreenManager.GraphicsDevice.BlendState = stateBlend;
            }

            base.Draw(gameTime);

            float scale = ScreenManager.GraphicsDevice.Viewport.Width / 1280f;

            // Draw game logo (title)
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            {
                Color logocolor = Color.White * TransitionAlpha;
                // On the first Draw the logo starts 24000 pixels above the top of the safe area,
                // and then it falls into place.
                if (!titleSetPositionFillIn)
                {
                    titleSetPositionFillIn = true;
                    posTitle = new Vector2(titleSafeArea.Center.X, titleSafeArea.Top - 24000);
                }
                // The same easing uses time/180: at 16.7 ms the factor is about 0.093, so the
                // first frame covers roughly 2230 of the 24000 pixels, and each later frame covers
                // about 9 percent of what remains. In trial mode the logo rests 20 pixels higher.
                if (Guide.IsTrialMode)
                {
                    posTitle = Vector2.Lerp(posTitle, new Vector2(titleSafeArea.Center.X, titleSafeArea.Top - 20), time / 180f);
                }
                else
                {
                    posTitle = Vector2.Lerp(posTitle, new Vector2(titleSafeArea.Center.X, titleSafeArea.Top), time / 180f);
                }
                // The origin at the texture's top-centre makes posTitle the logo's top-centre
                // point.
                spriteBatch.Draw(texTitleLogo, posTitle, null,
                    logocolor, 0f,
                    new Vector2(texTitleLogo.Width / 2, 0),
                    scale, SpriteEffects.None, 0);
            }
            spriteBatch.End();

            // Checked on every frame, so leaving trial mode while this menu is open restores the
            // 460-wide layout at y 350 and drops the Unlock entry. IndexOf returns -1 once the
            // entry is gone, so later frames remove nothing.
            if (!Guide.IsTrialMode)
            {
                boxEntriesWidth = 460;
                positionEntry = new Vector2(0.5f, 350);
                int indexremove = MenuEntries.IndexOf(entryUnlock);
                if (indexremove != -1)
                    MenuEntries.RemoveAt(indexremove); // remove Unlock option
            }
            else
            {
                // The entry box is wider (540) while in trial mode.
                boxEntriesWidth = 540;
                positionEntry = new Vector2(0.5f, 320);
            }
        }
    }
}

/*
 * Shows a logo centred in the title-safe area over a black fade, enlarging it a little every
 * frame, and once a 3.5-second countdown runs out calls LoadingScreen.Load once with a new
 * StartMenuScreen. All timing and state changes happen in Draw, and HandleInput is empty, so the
 * screen cannot be skipped by input. LoadContent must run before Draw, which uses the logo
 * texture; Release disposes that texture.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

#endregion

namespace AvatarRailPanic
{
    /// <summary>
    /// The logo screen of the game.
    /// </summary>
    class LogoMenuScreen : MenuScreen
    {
        #region Fields

        private ContentManager content;

        private Texture2D texLogo;

        /// <summary>
        /// 0 until the hand-off has been requested, then 1, so LoadingScreen.Load runs only once
        /// even though Draw keeps being called after the timer expires.
        /// </summary>
        private int state;

        TimeSpan timer;

        float scale;

        float scaleAdd;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public LogoMenuScreen()
            : base("Logo")
        {
            IsPopup = true;
            boxEntries = false;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(1.2);

            menuTitleVisible = false;

            state = 0;

            // Counted down in Draw by each frame's elapsed game time; the hand-off happens on the
            // first frame it is zero or below.
            timer = TimeSpan.FromMilliseconds(3500);

            // Grows by 0.000028 per millisecond, about 0.028 per second: at 1280 pixels wide the
            // base scale is 1 / 1.8 ≈ 0.556, reaching about 0.654 after 3.5 seconds.
            scaleAdd = 0.0f;
        }

        public override void LoadContent()
        {
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            texLogo = content.Load<Texture2D>("Textures/zalvitro_logo");
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void Release()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (texLogo != null)
                {
                    texLogo.Dispose();
                    texLogo = null;
                }
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Responds to input.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
        }

        /// <summary>
        /// Draw the menu screen.
        /// </summary>
        /// <param name="gameTime">Time passed since the last call to Update</param>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Rectangle titleSafeArea =
                ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle? nul = null;

            float elapsed_time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Logo image scale calcule.
            scale = (float)(ScreenManager.GraphicsDevice.Viewport.Width / 1280.0f / 1.8f) + scaleAdd;

            // Added after scale is computed, so each frame draws with the growth accumulated up to
            // the previous frame.
            scaleAdd += (elapsed_time * 0.000028f);
            
            // Change image logo.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);

            if (timer > TimeSpan.Zero)
            {
                timer -= gameTime.ElapsedGameTime;
            }
            else
            {
                // Once the timer has expired this branch is reached every frame; checking state
                // keeps the screen from loading the menu repeatedly.
                if (state == 0)
                {
                    state = 1;

                    // Go to the menu scren.
                    LoadingScreen.Load(ScreenManager, false, null, new GameScreen[] {
						null, new StartMenuScreen()});

                }
            }

            spriteBatch.Begin();

            Color color = Color.White * TransitionAlpha;

            // The origin is the texture's centre, so the logo stays centred on the safe area while
            // its scale grows.
            spriteBatch.Draw(texLogo,
                    new Vector2(titleSafeArea.Center.X, titleSafeArea.Center.Y), nul, color, 0,
                    new Vector2(texLogo.Width / 2, texLogo.Height / 2), scale,
                            SpriteEffects.None, 0);
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}

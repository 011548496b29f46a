/*
 * Shows a popup help panel: a centred message-box texture with seven control descriptions written
 * over it, then the base menu drawing with a single Start entry. The constructor sets the popup
 * and layout flags. LoadContent loads the panel texture through a ContentManager that this screen
 * owns. Draw dims the back buffer, draws the panel and the shadowed text in one sprite batch, and
 * only then calls the base draw. The texture is released either through UnloadContent, via the
 * content manager, or through Release and Dispose.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarRailPanic
{
    class ControlsMenuScreen : MenuScreen
    {
        float time;
        ContentManager content;
        Texture2D texMessageBoxHelp;

        public ControlsMenuScreen()
            : base(Strings.Controls)
        {
            IsPopup = true;

            // The only entry uses the cancel handler, so choosing Start does exactly what
            // cancelling does.
            MenuEntry exit = new MenuEntry(Strings.Start);
            exit.Selected += OnCancel;
            MenuEntries.Add(exit);

            menuTitleVisible = true;
            positionTitle = new Vector2(0.5f, 98);
            positionEntry = new Vector2(0.5f, 630);

            transitionEntry = false;
            boxEntries = false;
        }

        public override void LoadContent()
        {
            // The manager is created once, so a repeated LoadContent reuses the same manager and
            // its cached assets instead of building a second one.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            texMessageBoxHelp = content.Load<Texture2D>("Textures/message_box_controls");
        }

        public override void UnloadContent()
        {
            // Unloading the content manager disposes every asset it loaded, including the panel
            // texture.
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
            // With disposing false nothing is released; the field is set to null after Dispose, so
            // a second call skips the texture.
            if (disposing)
            {
                if (texMessageBoxHelp != null)
                {
                    texMessageBoxHelp.Dispose();
                    texMessageBoxHelp = null;
                }
            }
        }

        #endregion

        public override void Draw(GameTime gameTime)
        {
            time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            Viewport vp = ScreenManager.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = vp.TitleSafeArea;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Scale is relative to a layout 1280 pixels wide: a width of 1280 gives 1.0 and 1920
            // gives 1.5. It sizes the panel and the glyphs, while the text positions below stay
            // fixed pixel values.
            float scale = ScreenManager.GraphicsDevice.Viewport.Width / 1280f;

            SpriteFont myFont = ScreenManager.fontMessageBox;

            Rectangle? sourceRectangle = null;
            Vector2 position = new Vector2();
            const float lead = 67;
            // colorBlack holds white and is used for the panel and the text face; colorWhite holds
            // black and is used for the drop shadow; both fade with TransitionAlpha.
            Color colorBlack = Color.White * TransitionAlpha;
            Color colorWhite = Color.Black * TransitionAlpha;
            Vector2 origin = new Vector2();

            // Darkens what is already in the back buffer by two thirds of the transition alpha
            // before the panel is drawn on top.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha*2/3);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            // The origin at the texture centre and the position at the title-safe centre keep the
            // panel centred at any scale.
            spriteBatch.Draw(texMessageBoxHelp, new Vector2(titleSafeArea.Center.X, titleSafeArea.Center.Y), sourceRectangle, colorBlack,
                0f, new Vector2(texMessageBoxHelp.Width / 2, texMessageBoxHelp.Height / 2),
                scale, SpriteEffects.None, 0);
            // Text starts at x 508, y 160 and moves down by lead (67) per row: 160, 227, 294, 361,
            // then 428 for MoveLeft.
            position.X = 508;
            position.Y = 220-60;
            // Each label is drawn twice: first in colorWhite, offset by one scaled pixel as a
            // shadow, then in colorBlack at the exact position, so the face lands on top.
            spriteBatch.DrawString(myFont, Strings.JumpBarrelGreen_Jump, position + new Vector2(1*scale, 1*scale), colorWhite, 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(myFont, Strings.JumpBarrelGreen_Jump, position, colorBlack, 0, origin, scale, SpriteEffects.None, 0);
            position.Y += lead;
            spriteBatch.DrawString(myFont, Strings.JumpBarrelRed, position + new Vector2(1 * scale, 1 * scale), colorWhite, 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(myFont, Strings.JumpBarrelRed, position, colorBlack, 0, origin, scale, SpriteEffects.None, 0);
            position.Y += lead;
            spriteBatch.DrawString(myFont, Strings.JumpBarrelBlue, position + new Vector2(1 * scale, 1 * scale), colorWhite, 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(myFont, Strings.JumpBarrelBlue, position, colorBlack, 0, origin, scale, SpriteEffects.None, 0);
            position.Y += lead;
            spriteBatch.DrawString(myFont, Strings.JumpBarrelYellow, position + new Vector2(1 * scale, 1 * scale), colorWhite, 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(myFont, Strings.JumpBarrelYellow, position, colorBlack, 0, origin, scale, SpriteEffects.None, 0);

            position.Y += lead;
            spriteBatch.DrawString(myFont, Strings.MoveLeft, position + new Vector2(1 * scale, 1 * scale), colorWhite, 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(myFont, Strings.MoveLeft, position, colorBlack, 0, origin, scale, SpriteEffects.None, 0);
            // Half a lead (33.5) keeps the two movement lines together: MoveLeft at 428, MoveRight
            // at 461.5.
            position.Y += lead/2;
            spriteBatch.DrawString(myFont, Strings.MoveRight, position + new Vector2(1 * scale, 1 * scale), colorWhite, 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(myFont, Strings.MoveRight, position, colorBlack, 0, origin, scale, SpriteEffects.None, 0);
            // A gap of 1.2 leads (80.4) separates the box line, which lands at about 541.9.
            position.Y += lead * 1.2f;

            spriteBatch.DrawString(myFont, Strings.BreakBox, position + new Vector2(1 * scale, 1 * scale), colorWhite, 0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(myFont, Strings.BreakBox, position, colorBlack, 0, origin, scale, SpriteEffects.None, 0);

            spriteBatch.End();

            // Called after this batch has ended, so whatever the base screen draws lands over the
            // panel.
            base.Draw(gameTime);
        }
    }
}

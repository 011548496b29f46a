using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarRailPanic
{
    /// <summary>
    /// Popup screen asking if the user really wants to quit the game.
    /// </summary>
    class ExitScreen : GameScreen
    {
        Texture2D texMessageBox;
        ContentManager content;

        /// <summary>
        /// Raised when the user has accepted the message box.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        /// <summary>
        /// Raised when the user has cancelled the message box.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExitScreen()
        {
            // As a popup it leaves the screens beneath drawn; Draw darkens them to two-thirds
            // black at full transition.
            this.IsPopup = true;

            // Box and text colours are multiplied by TransitionAlpha, so the popup fades in over
            // 0.5 s and out over 0.3 s.
            this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.3);
        }

        public override void LoadContent()
        {
            if (content == null)
            {
                // The screen keeps its own content manager, created once, so UnloadContent
                // releases only this screen's texture.
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            texMessageBox = content.Load<Texture2D>("Textures\\message_box_exit");
        }


        public override void UnloadContent()
        {
            content.Unload();
        }


        /// <summary>
        /// Releases the resources used by this screen.
        /// </summary>
        public override void Release()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (texMessageBox != null)
                {
                    texMessageBox.Dispose();
                    texMessageBox = null;
                }
            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // We pass in our ControllingPlayer, which may either be null (to
            // accept input from any player) or a specific index. If we pass a null
            // controlling player, the InputState helper returns to us which player
            // actually provided the input. We pass that through to our Accepted and
            // Cancelled events, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                {
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                }

                // The handlers run before the popup begins transitioning off. Both branches close
                // the popup whether or not anyone subscribed.
                this.ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Raise the cancelled event, then exit the message box.
                if (Cancelled != null)
                {
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));
                }

                this.ExitScreen();
            }
        }


        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.fontTitle;
            SpriteFont font_menu = ScreenManager.fontMessageBox;
            // Scale is relative to a 1280-wide viewport: 1920 gives 1.5 and 640 gives 0.5.
            float scale =
                ScreenManager.GraphicsDevice.Viewport.Width / 1280.0f;

            Vector2 position = Vector2.Zero;

            float menu_separation = 60;

            Vector2 originIdentity = Vector2.Zero;

            Color color = Color.White * TransitionAlpha;
            Color color_shadow = Color.Black * TransitionAlpha;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2.0f / 3.0f);

            // Center the message text in the viewport.
            Viewport viewport_global = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport_global.Width, viewport_global.Height);

            // Drow box image.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            // With the origin at the texture centre, the box stays centred on the viewport at any
            // scale.
            spriteBatch.Draw(texMessageBox, new Vector2((viewportSize.X / 2),
                    (viewportSize.Y / 2)), null, color, 0.0f,
                    new Vector2((texMessageBox.Width / 2),
                    (texMessageBox.Height / 2)),
                    scale,
                    SpriteEffects.None,
                    0.0f);


            // Menu entries.
            string line = Strings.menuExit;
            // The title is centred using its scaled width. Its Y and the entries' positions are
            // absolute pixels that are not multiplied by scale; glyph size and the shadow offset
            // scale.
            position.X = (viewportSize.X - font.MeasureString(line).X * scale) / 2;
            position.Y = 268;

            // Draw text shadows.
            spriteBatch.DrawString(font, line, position + new Vector2(1.0f * scale, 1.0f * scale),
                    color_shadow, 0, originIdentity, scale, SpriteEffects.None, 0.0f);

            // Draw text.
            spriteBatch.DrawString(font, line, position,
                    color, 0, originIdentity, scale, SpriteEffects.None, 0.0f);


            // Entry one.
            line = Strings.Ok;
            // Ok sits at (460, 348). Cancel is 60 pixels lower at Y 408.
            position.X = 460;
            position.Y = 348;

            // Draw text shadows.
            spriteBatch.DrawString(font_menu, line, position + new Vector2(1.0f * scale, 1.0f * scale),
                    color_shadow, 0, originIdentity, scale, SpriteEffects.None, 0.0f);

            // Draw text.
            spriteBatch.DrawString(font_menu, line, position,
                    color, 0, originIdentity, scale, SpriteEffects.None, 0.0f);




            // Menu entry two.
            line = Strings.Cancel;
            position.Y += menu_separation;

            // Draw text shadows.
            spriteBatch.DrawString(font_menu, line, position + new Vector2(1.0f * scale, 1.0f * scale),
                    color_shadow, 0, originIdentity, scale, SpriteEffects.None, 0.0f);

            // Draw text.
            spriteBatch.DrawString(font_menu, line, position,
                    color, 0, originIdentity, scale, SpriteEffects.None, 0.0f);


            spriteBatch.End();
        }
    }
}

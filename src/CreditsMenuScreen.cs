using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRailPanic
{
    /// <summary>
    /// Popup over the main menu with the credits; its one entry or cancel closes it.
    /// </summary>
    class CreditsMenuScreen : MenuScreen
    {
        ContentManager content;
        Texture2D texMessageBox;

        public CreditsMenuScreen()
            : base(Strings.menuCredits)
        {
            IsPopup = true;
            menuTitleVisible = true;
            transitionEntry = false;
            boxEntries = false;

            MenuEntry continueMenuEntry = new MenuEntry(Strings.Continue);
            continueMenuEntry.Selected += OnCancel;
            MenuEntries.Add(continueMenuEntry);

            positionTitle = new Vector2(0.5f, 242.0f);
            positionEntry = new Vector2(0.5f, 480.0f);
        }

        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            texMessageBox = content.Load<Texture2D>("Textures\\message_box_generic");
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2.0f / 3.0f);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.fontMessageBox;
            Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            float ratio = ScreenManager.GraphicsDevice.Viewport.Width / 1280.0f;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            spriteBatch.Draw(texMessageBox, new Vector2(safeArea.Center.X, safeArea.Center.Y), null,
                             Color.White * TransitionAlpha, 0.0f,
                             new Vector2(texMessageBox.Width / 2, texMessageBox.Height / 2), ratio, SpriteEffects.None, 0.0f);

            // One centred line of text for each line of the credits.
            Vector2 center = new Vector2(safeArea.Center.X, 340);
            foreach (string text in Strings.Credits.Split('\n'))
            {
                Vector2 origin = font.MeasureString(text) / 2;
                spriteBatch.DrawString(font, text, center + new Vector2(ratio, ratio), Color.Black * TransitionAlpha,
                                       0.0f, origin, ratio, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, center, Color.White * TransitionAlpha, 0.0f, origin, ratio, SpriteEffects.None, 0f);
                center.Y += 50;
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRailPanic
{
    /// <summary>
    /// Popup over the finished run that saves the new hi-score table to the storage device, then
    /// shows the table with the new row blinking.
    /// </summary>
    class SaveHiScoresMenuScreen : MenuScreen
    {
        ContentManager content;
        Texture2D texMessageBox;
        HiScoreData[] hiScores;
        int indexNewHiScore;
        bool saved;

        public SaveHiScoresMenuScreen(HiScoreData[] hi_scores, int index_new_hiscore)
            : base(Strings.HiScores)
        {
            IsPopup = true;
            menuTitleVisible = true;
            transitionEntry = false;
            boxEntries = false;

            positionTitle = new Vector2(0.5f, 242.0f);

            hiScores = hi_scores;
            indexNewHiScore = index_new_hiscore;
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

        /// <summary>
        /// The popup has no entries and takes no input: it saves, then shows the table.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Saved once the popup is fully on, then the run beneath goes away with it.
            if (!saved && ScreenState == ScreenState.Active)
            {
                saved = true;
                HiScoresSaveLoad.Save(ScreenManager.storageDevice, hiScores);
                LoadingScreen.Load(ScreenManager, false, null, null, new HiScoresMenuScreen(indexNewHiScore));
            }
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

            string text = Strings.Saving;
            Vector2 center = new Vector2(safeArea.Center.X, safeArea.Center.Y);
            Vector2 origin = font.MeasureString(text) / 2;
            spriteBatch.DrawString(font, text, center + new Vector2(ratio, ratio), Color.Black * TransitionAlpha,
                                   0.0f, origin, ratio, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, center, Color.White * TransitionAlpha, 0.0f, origin, ratio, SpriteEffects.None, 0f);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}

/*
 * A popup message screen that draws a dimmed backdrop, a message-box texture and two centred lines
 * of text, with a single Continue entry. Choosing Continue and pressing cancel both load the
 * background and main menu screens through LoadingScreen. The texture comes from the screen's own
 * ContentManager, which LoadContent creates and UnloadContent unloads, while Release disposes the
 * texture.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace AvatarRailPanic
{
    class NoDeviceSelectedMenuScreen : MenuScreen
    {
        #region Fields

        float time;
        ContentManager content;

        Texture2D texMessageBox;
        #endregion // Fields

        #region Initialization

        public NoDeviceSelectedMenuScreen()
            : base(Strings.Controls)
        {
            IsPopup = true;

            // No title, slide-in or entry boxes, so only the message box and the Continue entry
            // appear.
            menuTitleVisible = false;

            transitionEntry = false;
            boxEntries = false;

            // Add menu options (to back) and event handlers.
            MenuEntry entryCancel = new MenuEntry(Strings.Continue);

            // Continue goes through the cancel adapter, so it runs the same OnCancel override as
            // the cancel button.
            entryCancel.Selected += OnCancel;

            MenuEntries.Add(entryCancel);

            // X of 0.5 centres the entry; Y of 430 is in the 720-high reference, so the entry
            // lands 430 px down at 720p and 645 px down at 1080p.
            positionEntry = new Vector2(0.5f, 430);
        }

        #endregion

        #region Handle Input

        public override void LoadContent()
        {
            // Created once and reused if LoadContent runs again; ScreenManager must already be
            // set.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            // load the textures for message boxes
            texMessageBox = content.Load<Texture2D>("Textures\\message_box");
        }

        public override void UnloadContent()
        {
            // Requires LoadContent to have created content.
            content.Unload();
        }

        public override void Release()
        {
            // Disposes the texture directly; Draw must not run after this, as it reads the
            // texture's size.
            Dispose(true);
            GC.SuppressFinalize(this);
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

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Instead of fading this popup out through ExitScreen, hands control to LoadingScreen
            // with a new background and main menu.
            LoadingScreen.Load(ScreenManager, false, null, 
                new BackgroundScreen(),
                new MainMenuScreen());
        }
        #endregion
        #region Draw
        public override void Draw(GameTime gameTime)
        {
            time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Rectangle actionSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            // Horizontal scale against a 1280-wide layout, for example 1.5 at 1920 px, applied to
            // the box and both text lines.
            float scaleHandlerWidth = ScreenManager.GraphicsDevice.Viewport.Width / 1280f;

            SpriteFont fontMessageBox = ScreenManager.fontMessageBox;

            Rectangle? rect = null;

            Vector2 position = Vector2.Zero;
            position.X = actionSafeArea.Center.X;
            position.Y = 320;

            float scaleTranslationY = 50;

            string str;

            // Dims whatever is behind to at most two-thirds black, following the transition.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Vector2 origin;
            float titleScale;

            Color color = Color.White * TransitionAlpha;
            Color textShadowColor = Color.Black * TransitionAlpha;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Half the texture size as origin centres the box on the safe area.
            spriteBatch.Draw(texMessageBox, new Vector2(actionSafeArea.Center.X, actionSafeArea.Center.Y), rect, color, 0, new Vector2(texMessageBox.Width / 2, texMessageBox.Height / 2), scaleHandlerWidth, SpriteEffects.None, 0);

            {

                position.X = actionSafeArea.Center.X;
                position.Y = 320;

                str =  Strings.NoHiScoresSave;

                // Half the measured text size as origin centres each line on the safe area's X.
                origin = fontMessageBox.MeasureString(str) / 2;

                titleScale = scaleHandlerWidth;

                spriteBatch.DrawString(fontMessageBox, str, position + new Vector2(1 * titleScale, 1 * titleScale), textShadowColor, 0, origin, titleScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(fontMessageBox, str, position, color, 0, origin, titleScale, SpriteEffects.None, 0);

                // The second line sits 50 px lower, and this gap is not scaled with the viewport.
                position.Y += scaleTranslationY;

                str = Strings.NoHiScoresSaveIsItPossibleContinued;

                origin = fontMessageBox.MeasureString(str) / 2;

                titleScale = scaleHandlerWidth;

                spriteBatch.DrawString(fontMessageBox, str, position + new Vector2(1 * titleScale, 1 * titleScale), textShadowColor, 0, origin, titleScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(fontMessageBox, str, position, color, 0, origin, titleScale, SpriteEffects.None, 0);
            }

            spriteBatch.End();
            // Called after End so the Continue entry is drawn in the base class's own batch, over
            // the box.
            base.Draw(gameTime);
        }

        #endregion
    }// class
}// namespace

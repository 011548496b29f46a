/*
 * Shows a popup over the darkened game telling the player the trial stops at a given level, with
 * one Continue entry. The constructor stores that level and wires the entry. Draw paints a message
 * box and two centred lines of text, the second ending in the stored level. Content is loaded
 * through a ContentManager that LoadContent creates and that UnloadContent uses, and Release frees
 * the box texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Particle3DSample;


namespace AvatarRailPanic
{
    /// <summary>
    /// Popup that tells the player how far the trial version goes.
    /// </summary>
    class NoticeTrialMenuScreen : MenuScreen
    {
        float time;

        ContentManager content;
        Texture2D texMessageBox;

        /// <summary>
        /// The level passed to the constructor, shown at the end of the second line.
        /// </summary>
        int trialMaxLevel;


        /// <summary>
        /// Constructor.
        /// </summary>
        public NoticeTrialMenuScreen(int trial_max_level)
            : base(Strings.Notice)
        {
            // As a popup, the screen under it stays visible, dimmed in Draw.
            IsPopup = true;
            menuTitleVisible = true;

            // The transitionEntry and boxEntries flags are defined in MenuScreen; here they are
            // switched off.
            transitionEntry = false;
            boxEntries = false;

            // Create our menu entries.
            MenuEntry continueMenuEntry = new MenuEntry(Strings.Continue);

            // Hook up menu event handlers.
            continueMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(continueMenuEntry);

            positionTitle = new Vector2(0.5f, 242.0f);
            // Places the Continue entry at y 480, below the two text lines drawn at 340 and 390.
            positionEntry = new Vector2(0.5f, 480.0f);

            trialMaxLevel = trial_max_level;
        }

        public override void LoadContent()
        {
            // The manager is created only once, so a repeated LoadContent reuses it.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            texMessageBox = content.Load<Texture2D>("Textures\\message_box_generic");
        }


        public override void UnloadContent()
        {
            // Throws if LoadContent never ran, since content is still null.
            content.Unload();
        }

        //メモリリーク防止
        public override void Release()
        {
            // Dispose(true) releases the texture, and suppressing finalization means no finalizer
            // runs for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (texMessageBox != null)
                {
                    texMessageBox.Dispose();//GraphicsResource
                    // Nulling the field makes a repeated Release skip the texture.
                    texMessageBox = null;
                }
            }
        }
        //↑ここまで

        public override void Draw(GameTime gameTime)
        {
            time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // With TransitionAlpha at 1 this darkens the back buffer by about 0.67, and less
            // during transitions.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2.0f / 3.0f);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.fontMessageBox;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle safeArea = viewport.TitleSafeArea;

            // 1280-wide layouts scale by 1.0, and 1920 wide by 1.5.
            float ratio = ScreenManager.GraphicsDevice.Viewport.Width / 1280.0f;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            //メッセージボックス
            spriteBatch.Draw(texMessageBox,
                            new Vector2(safeArea.Center.X, safeArea.Center.Y),
                            null,
                            Color.White * TransitionAlpha,
                            0.0f,
                            new Vector2(texMessageBox.Width / 2, texMessageBox.Height / 2),
                            ratio,
                            SpriteEffects.None, 0.0f);


            //"limited trial version"表示
            Vector2 center = new Vector2();
            String text;
            Color textcolor = Color.White * TransitionAlpha;
            Color shadowcolor = Color.Black * TransitionAlpha;
            Vector2 origin = Vector2.Zero;
            float menu_height = 50.0f;

            center.X = safeArea.Center.X;
            // Base y of 290; the step below moves the first line to 340 before anything is drawn.
            center.Y = 240 + 50;

            center.Y += menu_height;

            text = Strings.LimitedTrialVersion_1;
            // Half the measured string size as origin centres each line on center, so lines of any
            // length stay centred horizontally.
            origin = font.MeasureString(text) / 2;
            // The black copy is drawn first, one scaled pixel down and right, and becomes the
            // shadow under the white text.
            spriteBatch.DrawString(font, text,
                                         center + new Vector2(1.0f * ratio, 1f * ratio), shadowcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, center, textcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);

            center.Y += menu_height;

            // The level number is appended after a space, so a level of 3 gives the second string
            // followed by " 3".
            text = Strings.LimitedTrialVersion_2 + " " + trialMaxLevel.ToString();
            // The origin is measured again because the text now includes the number.
            origin = font.MeasureString(text) / 2;
            spriteBatch.DrawString(font, text,
                                         center + new Vector2(1.0f * ratio, 1f * ratio), shadowcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, center, textcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);


            spriteBatch.End();

            // The base MenuScreen draws its title and the Continue entry after this batch ends, so
            // they appear above the box.
            base.Draw(gameTime);
        }
    }



}

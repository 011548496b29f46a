/*
 * Shows the game-over popup over the darkened game and turns the A, B and X buttons into retry,
 * return to the main menu, and high scores or the trial unlock screen. The constructor adds no
 * menu entries, so Draw paints the three labels itself, in the same order as the button checks in
 * HandleInput. LoadContent must run before Draw or UnloadContent, because both use the texture or
 * content manager it creates. Release frees the message-box texture through Dispose(true).
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Particle3DSample;

namespace AvatarRailPanic
{
    class GameOverMenuScreen : MenuScreen
    {
        float time;

        //ビデオメッセージボックス用
        ContentManager content;
        /// <summary>
        /// Drawn centred in the title-safe area behind the labels; released both by UnloadContent
        /// and by Release.
        /// </summary>
        Texture2D texMessageBox;

        /// <summary>
        /// Receives the pad that made the press from each IsNewButtonPress call.
        /// </summary>
        PlayerIndex playerIndex;

        public GameOverMenuScreen()
            : base(Strings.GameOver)
        {
            // As a popup, the game screen beneath stays visible and is dimmed by
            // FadeBackBufferToBlack in Draw.
            IsPopup = true;
            menuTitleVisible = true;

            transitionEntry = false;
            boxEntries = false;

            // The title sits at y 243, and Draw starts the first label 60 below it, at 303.
            positionTitle = new Vector2(0.5f, 243.0f);

            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.3f);
        }

        public override void LoadContent()
        {
            // The manager is created only once, so a second LoadContent call reuses it rather than
            // making another.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            texMessageBox = content.Load<Texture2D>("Textures\\message_box_game_over");
        }

        public override void UnloadContent()
        {
            // Throws if LoadContent never ran, because content is still null.
            content.Unload();
        }

        //メモリリーク防止
        public override void Release()
        {
            // Dispose(true) frees the texture, and suppressing finalization means the runtime
            // won't run a finalizer for this object later.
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
                    // Clearing the field makes a second Release skip the texture.
                    texMessageBox = null;
                }
            }
        }
        //↑ここまで


        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // The three checks are separate ifs, not else-ifs, so each press found in the same
            // update is acted on.
            if (input.IsNewButtonPress(Buttons.A,
                                       ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }

            if (input.IsNewButtonPress(Buttons.B,
                                       ControllingPlayer, out playerIndex))
            {

                // Replaces the screens with a fresh background and main menu; the false argument
                // is passed as LoadingScreen.Load's second parameter.
                LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen());
            }

            //ハイスコアとか
            if (input.IsNewButtonPress(Buttons.X,
                                       ControllingPlayer, out playerIndex))
            {
                // In trial mode, X opens the unlock prompt on top instead of loading the high
                // scores, matching the label Draw picks.
                if (Guide.IsTrialMode)
                {
                    ScreenManager.AddScreen(new UnlockFullGameMenuScreen(),
                                            ScreenManager.playerIndex);

                }
                else
                {
                    LoadingScreen.Load(
                        ScreenManager,
                        false,
                        null,
                        null,
                        new HiScoresMenuScreen(-1));
                }
            }
        }


        public override void Draw(GameTime gameTime)
        {
            time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.fontMessageBox;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle safeArea = viewport.TitleSafeArea;

            // Scale from a 1280-wide layout, so 1920 wide gives 1.5 and 1280 gives 1.0.
            float ratio = ScreenManager.GraphicsDevice.Viewport.Width / 1280.0f;

            // At full TransitionAlpha of 1 this darkens the back buffer by about 0.67, and less
            // while fading in or out.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2.0f / 3.0f);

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


            Vector2 center = Vector2.Zero;
            String text;
            Color textcolor = Color.White * TransitionAlpha;
            Color shadowcolor = Color.Black * TransitionAlpha;
            Vector2 origin = Vector2.Zero;
            // Gap between label rows, so the labels fall at y 303, 370 and 437.
            float menu_height = 67.0f;

            center.X = 486.0f;
            center.Y = 243.0f + 60;

            text = Strings.Retry;
            // The shadow is the same text drawn first in black, offset one scaled pixel down and
            // right, so the white copy covers most of it.
            spriteBatch.DrawString(font, text,
                                            center + new Vector2(1.0f * ratio, 1f * ratio), shadowcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, center, textcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);

            center.Y += menu_height;

            text = Strings.MainMenu;
            spriteBatch.DrawString(font, text,
                                         center + new Vector2(1.0f * ratio, 1f * ratio), shadowcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, center, textcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);


            center.Y += menu_height;

            //ハイスコアとか
            if (Guide.IsTrialMode)
            {
                text = Strings.menuUnlockFullGame;
            }
            else
            {
                text = Strings.HiScores;
            }

            // Same shadow-then-text pair as above, for whichever third label the trial check
            // picked.
            spriteBatch.DrawString(font, text,
                                        center + new Vector2(1.0f * ratio, 1f * ratio), shadowcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, center, textcolor, 0.0f, origin, ratio, SpriteEffects.None, 0f);


            spriteBatch.End();

            // Runs MenuScreen's own drawing after the batch is ended, so its title is drawn above
            // the box.
            base.Draw(gameTime);
        }

    }
}

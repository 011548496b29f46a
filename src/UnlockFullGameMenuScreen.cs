/*
 * Shows a popup that opens the marketplace for the controlling player and then returns to the main
 * menu. Draw runs a small state machine, one step per frame: it skips the first frame, opens the
 * marketplace if a gamer is signed in, waits for the guide to close, then loads the background and
 * main menu screens. If no gamer is signed in, or opening the marketplace throws, it jumps to the
 * idle end state and draws a two-line message box along with the Continue entry, which is bound to
 * OnCancel.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarRailPanic
{
    class UnlockFullGameMenuScreen : MenuScreen
    {
        ContentManager content;
        Texture2D texMessageBox;
        /// <summary>
        /// Runs from 0 to 4; 4 is the idle end state, reached after loading the menus or after a
        /// sign-in failure.
        /// </summary>
        int purchaseState;
        bool GuideShownMarketPlace;
        bool drawMessageInvalidSigned;

        public UnlockFullGameMenuScreen()
            : base(Strings.menuUnlockFullGame)
        {
            IsPopup = true;
            menuTitleVisible = true;
            transitionEntry = false;
            boxEntries = false;

            MenuEntry continueEntry = new MenuEntry(Strings.Continue);
            continueEntry.Selected += OnCancel;

            MenuEntries.Add(continueEntry);

            positionTitle = new Vector2(0.5f, 242.0f);
            positionEntry = new Vector2(0.5f, 480.0f);
        }

        /// <summary>
        /// Creates the content manager only once, and resets the purchase state each time the
        /// screen loads.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            texMessageBox = content.Load<Texture2D>("Textures\\message_box_generic");

            purchaseState = 0;
            GuideShownMarketPlace = false;
            drawMessageInvalidSigned = false;
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        /// <summary>
        /// Disposes the message box texture and suppresses finalization.
        /// </summary>
        public override void Release()
        {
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

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack((TransitionAlpha * 2.0f) / 3.0f);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Rectangle tittleSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            // Scale is viewport width over 1280 and is not clamped here, so a 1920-wide viewport
            // gives 1.5.
            float scale = ScreenManager.GraphicsDevice.Viewport.Width / (1280.0f);

            Vector2 position;
            String line;
            float lineSpacing;

            SpriteFont fontMessageBox = ScreenManager.fontMessageBox;
            Rectangle? rectImagen = null;
            Vector2 origin;

            position = Vector2.Zero;
            lineSpacing = 50.0f;
            Color color = Color.White * TransitionAlpha;
            Color outlineColor = Color.Black * TransitionAlpha;

            // Only the failure path draws anything besides the darkened back buffer, and base.Draw
            // runs only here.
            if (drawMessageInvalidSigned)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(texMessageBox, new Vector2(tittleSafeArea.Center.X, tittleSafeArea.Center.Y), rectImagen, color, 0, new Vector2(texMessageBox.Width / 2, texMessageBox.Height / 2), scale, SpriteEffects.None, 0.0f);

                position.X = tittleSafeArea.Center.X;
                // Lines start 50 below y 290, so they land at 340 and 390 before scaling; each is
                // drawn first in black, offset by one scaled pixel as a shadow, then in white on
                // top.
                position.Y = 290;

                position.Y = position.Y + lineSpacing;
                line = Strings.InvalidSigned_1;
                origin = fontMessageBox.MeasureString(line) / 2.0f;
                spriteBatch.DrawString(fontMessageBox, line, position + new Vector2(1 * scale, 1 * scale), outlineColor, 0, origin, scale, SpriteEffects.None, 0.0f);
                spriteBatch.DrawString(fontMessageBox, line, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);

                position.Y = position.Y + lineSpacing;
                line = Strings.InvalidSigned_2;
                origin = fontMessageBox.MeasureString(line) / 2.0f;
                spriteBatch.DrawString(fontMessageBox, line, position + new Vector2(1 * scale, 1 * scale), outlineColor, 0, origin, scale, SpriteEffects.None, 0.0f);
                spriteBatch.DrawString(fontMessageBox, line, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);

                spriteBatch.End();

                base.Draw(gameTime);
            }

            switch (purchaseState)
            {
                // The first frame only advances the state, so the marketplace opens on the
                // following frame.
                case 0:
                    ++purchaseState;
                    return;
                case 1:
                    if(!GuideShownMarketPlace && !Guide.IsVisible)
                    {
                        try
                        {
                            // If ControllingPlayer has no value, reading Value throws, and the
                            // catch takes the same failure path.
                            if (Gamer.SignedInGamers[(int)ControllingPlayer.Value] != null)
                            {
                                Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace((PlayerIndex)ControllingPlayer);
                                GuideShownMarketPlace = true;
                                ++purchaseState;
                            }
                            else
                            {
                                drawMessageInvalidSigned = true;
                                purchaseState = 4;
                            }
                        }
                        catch
                        {
                            drawMessageInvalidSigned = true;
                            purchaseState = 4;
                        }
                        return;
                    }
                    break;
                case 2:
                    // Moves on only once the guide has closed again; while it stays open, Draw
                    // returns each frame.
                    if (GuideShownMarketPlace && !Guide.IsVisible)
                    {
                        GuideShownMarketPlace = false;
                        ++purchaseState;
                    }
                    else
                    {
                        return;
                    }
                    break;
                case 3:
                    // Replaces the screens with the background and main menu through the loading
                    // screen, then moves to the idle state so this runs only once.
                    LoadingScreen.Load(this.ScreenManager, false, null, new GameScreen[2] { new BackgroundScreen(), new MainMenuScreen() });
                    ++purchaseState;
                    break;
                default:
                    break;
            }
            return;
        }

    }
}

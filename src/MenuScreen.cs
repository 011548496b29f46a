/*
 * Base for text menus: a list of MenuEntry items that this screen navigates, updates and draws.
 * HandleInput moves selectedEntry with wraparound, skips disabled entries, plays menu sound cues
 * and hands select or cancel to the virtual OnSelectEntry and OnCancel. Draw lays entries out in a
 * 1280 by 720 reference space scaled to the viewport and clamped to the title-safe area. It slides
 * them and the title with the screen transition and can draw a translucent box behind each entry.
 * The public fields let derived screens tune this layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRailPanic
{
    abstract class MenuScreen : GameScreen
    {
        /// <summary>
        /// Entries in display order; selectedEntry indexes into this list.
        /// </summary>
        public List<MenuEntry> menuEntries = new List<MenuEntry>();
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        public int selectedEntry = 0;
        public string menuTitle;

        /// <summary>
        /// Layout position in 1280 by 720 reference pixels; a component of exactly 0.5 means the
        /// centre of the viewport instead.
        /// </summary>
        public Vector2 positionEntry;
        public Vector2 positionTitle;
        /// <summary>
        /// Added after the safe-area clamp, in the same reference units, so it can push entries
        /// past the clamp.
        /// </summary>
        public Vector2 offsetEntry = Vector2.Zero;
        public bool menuTitleVisible = true;
        public Color menuTitleColor =Color.White;
        public bool transitionEntry = true;
        /// <summary>
        /// Multiplies each entry's text height to space the next one; 1 stacks them at the font's
        /// line height.
        /// </summary>
        public float leadingFactor = 1;
        /// <summary>
        /// -1 sizes the boxes to the widest entry text; any other value is the box width in pixels.
        /// </summary>
        public int boxEntriesWidth = -1;
        public int boxEntriesOffsetY = 10;
        /// <summary>
        /// Box alpha is TransitionAlpha divided by this, so the default 3 gives one-third opacity
        /// when fully on.
        /// </summary>
        public float boxEntriesAlphaFactor = 3;
        public float menuEntryScaleSelected = 1;
        public bool boxEntries;

        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input.IsMenuUp(ControllingPlayer))
            {
                // Moving up wraps from the first entry to the last.
                selectedEntry--;

                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;

                // Keeps stepping past disabled entries; the list must hold at least one enabled
                // entry or this never stops, and an empty list fails on the index.
                while (!menuEntries[selectedEntry].Enabled)
                {
                    selectedEntry--;

                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;
                }

                menuEntries[selectedEntry].pulsate = 1.0f;

                if (menuEntries.Count > 1)
                {// Under a 1-entry menu the sound becomes annoying
                ScreenManager.AudioObjects.soundBank.PlayCue("Menu_Select");
                }
            }

            // Moving down mirrors the up case, wrapping from the last entry to the first and
            // skipping disabled ones.
            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;

                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;

                while (!menuEntries[selectedEntry].Enabled)
                {
                    selectedEntry++;

                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;
                }

                menuEntries[selectedEntry].pulsate = 1.0f;

                if (menuEntries.Count > 1)
                {// Under a 1-entry menu the sound becomes annoying
                ScreenManager.AudioObjects.soundBank.PlayCue("Menu_Select");
                }
            }

            PlayerIndex playerIndex;

            // Select is checked before cancel, so a frame reporting both only selects; the confirm
            // cue plays after the entry has handled the selection.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
                ScreenManager.AudioObjects.soundBank.PlayCue("Menu_Confirm");
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }
        /// <summary>
        /// The entry is taken from selectedEntry and the call is forwarded to that MenuEntry's own
        /// OnSelectEntry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }
        /// <summary>
        /// Default cancel closes this menu through its off-transition.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }
        /// <summary>
        /// Matches the signature of an entry's Selected event, so an entry can be wired to act as
        /// cancel.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Only an active screen shows a selected entry, so nothing is highlighted while
                // fading out or covered.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.font;
            Rectangle actionSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

            Vector2 position = Vector2.Zero;
            bool centerOnX = false;

            // Exactly 0.5 centres the menu and switches entries to centred origins; any other X is
            // a pixel position in the 1280-wide reference, so 640 on a 1920-wide viewport becomes
            // 960 before the safe-area clamp.
            if (positionEntry.X == 0.5f)
            {
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2;
                centerOnX = true;
            }
            else
            {
                position.X = positionEntry.X * ScreenManager.GraphicsDevice.Viewport.Width / 1280;

                if (position.X < actionSafeArea.Left)
                    position.X = actionSafeArea.Left;
                if (position.X > actionSafeArea.Right)
                    position.X = actionSafeArea.Right;
            }

            if (positionEntry.Y == 0.5f)
            {
                position.Y = ScreenManager.GraphicsDevice.Viewport.Height / 2;
            }
            else
            {
                // Y maps from a 720-high reference: 430 on a 1080-high viewport becomes 645.
                position.Y = positionEntry.Y * ScreenManager.GraphicsDevice.Viewport.Height / 720;

                if (position.Y < actionSafeArea.Top)
                    position.Y = actionSafeArea.Top;
                if (position.Y > actionSafeArea.Bottom)
                    position.Y = actionSafeArea.Bottom;
            }

            if (offsetEntry.X != 0)
                position.X += ScreenManager.GraphicsDevice.Viewport.Width * offsetEntry.X / 1280;

            if (offsetEntry.Y != 0)
                position.Y += ScreenManager.GraphicsDevice.Viewport.Height * offsetEntry.Y / 720;

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // Entries slide by the squared transition: at TransitionPosition 0.5 the offset is
            // 0.25 × 1100 = 275 px. They sit above their rest spot while fading in and below it
            // otherwise, and at 0 they are in place.
            if(transitionEntry)
            {
            if (ScreenState == ScreenState.TransitionOn)
                position.Y -= transitionOffset * 1100;
            else
                position.Y += transitionOffset * 1100;
            }

            // Draw each menu entry in turn.
            spriteBatch.Begin();

            // The box width is the widest entry text measured with the menu font when
            // boxEntriesWidth is -1, and the fixed width otherwise.
            int maxWidth;
            if (boxEntriesWidth == -1)
            {
                maxWidth = -1;
                for (int i = 0; i < menuEntries.Count; i++)
                {
                    MenuEntry entry = menuEntries[i];

                    if (font.MeasureString(entry.Text).X > maxWidth)
                        maxWidth = (int)font.MeasureString(entry.Text).X;
                }
            }
            else
            {
                maxWidth = boxEntriesWidth;
            }

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                Vector2 origin = Vector2.Zero;

                if (centerOnX)
                    origin.X = font.MeasureString(menuEntry.Text).X / 2;
                else
                    origin.X = 0;

                origin.Y = font.MeasureString(menuEntry.Text).Y / 2;

                if (boxEntries)
                {
                    int w1 = 5;
                    int h1 = 6;

                    Color boxColor = Color.White * (TransitionAlpha / boxEntriesAlphaFactor);

                    int width = maxWidth;
                    int height = (int)font.MeasureString(menuEntry.Text).Y;

                    // The box is centred horizontally on position.X and vertically on the entry,
                    // whose origin is half its text height, with 5 px padding on each side and 6
                    // px above and below.
                    Rectangle r = new Rectangle(
                        (int)(position.X - (width / 2)) - w1,
                        (int)(position.Y - (int)font.MeasureString(menuEntry.Text).Y / 2) - h1,
                        width + w1 * 2,
                        height + h1 * 2);
                    spriteBatch.Draw(ScreenManager.texItem, r, null, boxColor, 0f, new Vector2(0, 0), SpriteEffects.None, 0);
                }

                menuEntry.Draw(this, position, origin, isSelected, menuEntryScaleSelected, gameTime, font);

                // Entries stack by their measured height times leadingFactor: a 40 px line with a
                // factor of 1.5 moves the next entry down 60 px.
                position.Y += font.MeasureString(menuEntry.Text).Y * leadingFactor;
            }

            // Draw the menu title
            if (menuTitleVisible)
            {
                Vector2 positionMenuTitle = Vector2.Zero;
                SpriteFont fontMenuTitle = ScreenManager.fontTitle;

                if (positionTitle.X == 0.5f)
                {
                    positionMenuTitle.X = ScreenManager.GraphicsDevice.Viewport.Width / 2;
                }
                else
                {
                    positionMenuTitle.X = positionTitle.X * ScreenManager.GraphicsDevice.Viewport.Width / 1280;

                    if (positionMenuTitle.X < actionSafeArea.Left)
                        positionMenuTitle.X = actionSafeArea.Left;
                    if (positionMenuTitle.X > actionSafeArea.Right)
                        positionMenuTitle.X = actionSafeArea.Right;
                }

                if (positionTitle.Y == 0.5f)
                {
                    positionMenuTitle.Y = ScreenManager.GraphicsDevice.Viewport.Height / 2;
                }
                else
                {
                    positionMenuTitle.Y = positionTitle.Y * ScreenManager.GraphicsDevice.Viewport.Height / 720;

                    if (positionMenuTitle.Y < actionSafeArea.Top)
                        positionMenuTitle.Y = actionSafeArea.Top;
                    if (positionMenuTitle.Y > actionSafeArea.Bottom)
                        positionMenuTitle.Y = actionSafeArea.Bottom;
                }

                Vector2 originMenuTitle = Vector2.Zero;

                // Only a centred title uses half its size as origin, which centres it on both
                // axes; otherwise its top-left corner sits at the position.
                if (positionTitle.X == 0.5f)
                    originMenuTitle = fontMenuTitle.MeasureString(menuTitle) / 2;
                else
                    originMenuTitle = Vector2.Zero;

                // Rebuilt from RGB so any alpha in menuTitleColor is dropped before fading by
                // TransitionAlpha.
                Color titleColor = new Color(menuTitleColor.R, menuTitleColor.G, menuTitleColor.B) * TransitionAlpha;
                float titleScale = 1.1f;

                if (transitionEntry)
                {
                    // The title always moves up, by the squared transition times 100, so it
                    // travels at most 100 px.
                    positionMenuTitle.Y -= transitionOffset * 100;
                }

                Color textShadowColor = Color.Black * TransitionAlpha;

                // The shadow is drawn first, offset by one pixel at the title scale, so the
                // coloured text lands on top.
                spriteBatch.DrawString(fontMenuTitle, menuTitle, positionMenuTitle + new Vector2(1 * titleScale, 1 * titleScale), textShadowColor, 0, originMenuTitle, titleScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(fontMenuTitle, menuTitle, positionMenuTitle, titleColor, 0, originMenuTitle, titleScale, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }
    }
}

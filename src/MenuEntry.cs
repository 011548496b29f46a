using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRailPanic
{
    /// <summary>
    /// One line of a MenuScreen: its text fades with the screen, turns yellow while selected and
    /// pulses for a moment after the selection moves onto it.
    /// </summary>
    class MenuEntry
    {
        string text;
        bool enabled = true;

        /// <summary>
        /// Fades from 0 to 1 while the entry is selected and back when it is not.
        /// </summary>
        float selectionFade;

        /// <summary>
        /// Set to 1 by MenuScreen when the selection moves here; Update brings it back to 0.
        /// </summary>
        public float pulsate;

        public event EventHandler<PlayerIndexEventArgs> Selected;

        public MenuEntry(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }

        public bool Enabled
        {
            get { return enabled; }
        }

        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        public void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);

            pulsate = Math.Max(pulsate - (float)gameTime.ElapsedGameTime.TotalSeconds * 2, 0);
        }

        /// <summary>
        /// Drawn inside the screen's own Begin and End.
        /// </summary>
        public void Draw(MenuScreen screen, Vector2 position, Vector2 origin, bool isSelected,
                         float scaleSelected, GameTime gameTime, SpriteFont font)
        {
            Color color = isSelected ? Color.Yellow : Color.White;
            color *= screen.TransitionAlpha;

            float scale = 1 + selectionFade * (scaleSelected - 1);
            scale += (float)Math.Sin(pulsate * MathHelper.Pi) * 0.1f;

            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            // The shadow is drawn first, one pixel down and right, so the text lands on top.
            spriteBatch.DrawString(font, text, position + new Vector2(1, 1), Color.Black * screen.TransitionAlpha,
                                   0, origin, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, text, position, color, 0, origin, scale, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// Tells which player chose a menu entry.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        PlayerIndex playerIndex;

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}

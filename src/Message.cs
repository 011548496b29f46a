using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRailPanic
{
    /// <summary>
    /// A floating text tied to a point of the world: it moves away from that point by its offset,
    /// fades over its duration and then turns inactive.
    /// </summary>
    class Message
    {
        GraphicsDevice device;
        SpriteFont font;
        Vector2 offset;
        Matrix world;
        float duration;
        float moveTime;
        float elapsed;

        public string Text;
        public float Scale = 1;
        public Color Color = Color.White;
        public bool active = true;

        public Message(GraphicsDevice device, string text, int duration, SpriteFont font, Vector2 offset, Matrix world)
            : this(device, text, duration, duration, font, offset, world)
        {
        }

        /// <summary>
        /// The text reaches its offset after moveTime milliseconds and stays there.
        /// </summary>
        public Message(GraphicsDevice device, string text, int duration, int moveTime, SpriteFont font, Vector2 offset, Matrix world)
        {
            this.device = device;
            this.font = font;
            this.offset = offset;
            this.world = world;
            this.duration = duration;
            this.moveTime = moveTime;
            Text = text;
        }

        public void Draw(SpriteBatch spriteBatch, Matrix view, Matrix projection, GameTime gameTime)
        {
            if (!active)
                return;

            elapsed += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (elapsed >= duration)
            {
                active = false;
                return;
            }

            Vector3 projected = device.Viewport.Project(Vector3.Zero, projection, view, world);
            float moved = Math.Min(elapsed / moveTime, 1);
            // Up and to the right of the point: screen Y grows downwards.
            Vector2 position = new Vector2(projected.X + offset.X * moved, projected.Y - offset.Y * moved);

            // Fully shown for the first half, then fading out.
            float alpha = MathHelper.Clamp(2 * (1 - elapsed / duration), 0, 1);
            Vector2 origin = font.MeasureString(Text) / 2;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            spriteBatch.DrawString(font, Text, position + new Vector2(2, 2), Color.Black * alpha, 0, origin, Scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, Text, position, Color * alpha, 0, origin, Scale, SpriteEffects.None, 0);
            spriteBatch.End();
        }
    }
}

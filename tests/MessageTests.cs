/*
 * Checks how long a Message lives by drawing it twice on its own, outside the screen stack, with
 * frames of 1000 ms each. The message is made with 1500 as its duration and is placed at (0, 10,
 * -4050), and the camera looks at that point from (0, 120, -3650). After the first frame, 1000 ms
 * have passed, less than 1500, so the message must still be active; after the second, 2000 ms have
 * passed, and it must not be.
 */
using System;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class MessageTests
    {
        readonly GameFixture fixture;

        public MessageTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void MessageShowsForItsDurationThenTurnsInactive()
        {
            fixture.RunUntil(() => true);
            fixture.Run(() =>
            {
                Message message = new Message(fixture.Game.GraphicsDevice, "400", 1500, fixture.Screens.fontPoints,
                                              new Vector2(100, 100), Matrix.CreateTranslation(0, 10, -4050));
                Matrix view = Matrix.CreateLookAt(new Vector3(0, 120, -3650), new Vector3(0, 10, -4050), Vector3.Up);
                Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16 / 9f, 1, 100000);
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(1000));

                message.Draw(fixture.Screens.SpriteBatch, view, projection, frame);
                Assert.True(message.active);
                message.Draw(fixture.Screens.SpriteBatch, view, projection, frame);
                Assert.False(message.active);
            });
        }
    }
}

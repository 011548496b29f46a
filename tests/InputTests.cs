using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class InputTests
    {
        readonly GameFixture fixture;

        public InputTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void KeyboardPadIsConnectedAndLosingAPadIsNoticed()
        {
            fixture.RunUntil(() => true);
            fixture.Run(() => Assert.True(GamePad.GetState(PlayerIndex.One).IsConnected));

            InputState input = new InputState();
            Assert.False(input.IsControllerDisconnected(0, input));
            input.GamePadWasConnected[0] = true;
            Assert.True(input.IsControllerDisconnected(0, input));
        }
    }
}

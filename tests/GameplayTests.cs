using System.Linq;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class GameplayTests
    {
        readonly GameFixture fixture;

        public GameplayTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        int ParticleSystems()
        {
            return fixture.Game.Components.OfType<ParticleSystem>().Count();
        }

        void Play()
        {
            fixture.ToMainMenu();
            fixture.Run(() => LoadingScreen.Load(fixture.Screens, true, PlayerIndex.One, new GameplayScreen()));
        }

        [Fact]
        public void TrialRunLoadsWithNoticeAndLeavingRemovesParticles()
        {
            Play();
            fixture.RunUntil(() => fixture.Top<NoticeTrialMenuScreen>() != null, 60);
            Assert.Equal(9, ParticleSystems());

            fixture.ToMainMenu();
            Assert.Equal(0, ParticleSystems());
        }

        [Fact]
        public void FullGameSkipsTheNoticeAndTheUnlockEntry()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                fixture.RunUntil(() => true);
                fixture.Run(() => Assert.DoesNotContain(Strings.menuUnlockFullGame,
                                                        new MainMenuScreen().menuEntries.Select(e => e.Text)));
                Play();
                fixture.RunUntil(() => fixture.Top<ControlsMenuScreen>() != null, 60);
                Assert.Null(fixture.Top<NoticeTrialMenuScreen>());
                fixture.ToMainMenu();
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }
    }
}

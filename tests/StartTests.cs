using System.Linq;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class StartTests
    {
        readonly GameFixture fixture;

        public StartTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void LogoLeadsToStartScreenThenHiScoresToMainMenu()
        {
            fixture.RunUntil(() => fixture.Top<StartMenuScreen>() != null || fixture.Screens.storageDevice != null);
            fixture.ToMainMenu();

            fixture.Run(() =>
            {
                Assert.NotNull(fixture.Top<BackgroundScreen>());
                Assert.Equal(HiScoresSaveLoad.MaxHiScore, fixture.Screens.hiScores.Length);
                Assert.NotNull(fixture.Screens.storageDevice);
                // The trial menu carries the unlock entry before Exit.
                Assert.Equal(new[] { Strings.menuPlay, Strings.menuHiScores, Strings.menuOptions, Strings.menuCredits,
                                     Strings.menuUnlockFullGame, Strings.menuExit },
                             fixture.Top<MainMenuScreen>().menuEntries.Select(e => e.Text));
            });
        }
    }
}

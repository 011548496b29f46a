/*
 * Checks the way from the start screen to the main menu, with the storage device cleared first.
 * Pressing A must choose a device again and load a table of exactly MaxHiScore rows. It must also
 * leave the background screen under a main menu whose entries come in the trial order.
 */
using System.Linq;
using AvatarRailPanic;
using Microsoft.Xna.Framework.Input;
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
        public void AOnTheStartScreenLoadsHiScoresAndShowsTheMainMenu()
        {
            StartMenuScreen start = fixture.ToStartScreen();
            // Cleared so the assert below shows that A picked a device itself, not that one was
            // already there.
            fixture.Run(() => fixture.Screens.storageDevice = null);
            fixture.Press(start, Buttons.A);
            fixture.RunUntil(() => fixture.Top<MainMenuScreen>() != null && fixture.Top<LoadingScreen>() == null);

            fixture.Run(() =>
            {
                Assert.NotNull(fixture.Top<BackgroundScreen>());
                // The loaded table always has MaxHiScore rows, whether or not any file was found.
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

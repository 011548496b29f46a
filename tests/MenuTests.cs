/*
 * Walks the menus of the shared game: Press sends a button to a given screen, Choose picks an
 * entry by its text, and Opened and Top show which screen ends up on the stack. MainMenu returns
 * to the main menu and waits until it is active before anything is pressed on it. The tests cover
 * the exit box, the option volumes, credits, the unlock entry, pausing and the game over box.
 * Changes that would outlast a test are undone in finally blocks: the Exiting handler is removed
 * and Guide.SimulateTrialMode is set back to true.
 */
using System;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class MenuTests
    {
        readonly GameFixture fixture;

        public MenuTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        MainMenuScreen MainMenu()
        {
            fixture.ToMainMenu();
            MainMenuScreen menu = fixture.Top<MainMenuScreen>();
            // Waits for the menu to become active, so the presses that follow are handled by it.
            fixture.RunUntil(() => menu.IsActive);
            return menu;
        }

        [Fact]
        public void ExitBoxGoesBackWithBAndEndsTheGameWithA()
        {
            MainMenuScreen menu = MainMenu();
            fixture.Choose(menu, Strings.menuExit);
            fixture.Press(fixture.Opened<ExitScreen>(), Buttons.B);
            // B on the exit box only closes it and gives control back to the main menu.
            fixture.RunUntil(() => fixture.Top<ExitScreen>() == null && menu.IsActive);

            bool exiting = false;
            // The handler records the exit and cancels it, so the game keeps running for the other
            // tests that share it.
            EventHandler<ExitingEventArgs> keepRunning = (sender, e) => { exiting = true; e.Cancel = true; };
            fixture.Game.Exiting += keepRunning;
            try
            {
                // B on the main menu opens the exit box again, and A on it asks the game to exit.
                fixture.Press(menu, Buttons.B);
                fixture.Press(fixture.Opened<ExitScreen>(), Buttons.A);
                fixture.RunUntil(() => exiting);
            }
            finally
            {
                fixture.Game.Exiting -= keepRunning;
            }
            // The exit was cancelled, but the box still has to leave the stack.
            fixture.RunUntil(() => fixture.Top<ExitScreen>() == null);
        }

        [Fact]
        public void OptionsStepTheVolumesWithinRangeAndCancelRestoresThem()
        {
            fixture.Choose(MainMenu(), Strings.menuOptions);
            OptionsMenuScreen options = fixture.Opened<OptionsMenuScreen>();
            ScreenManager screens = fixture.Screens;
            float music = screens.userOptionsVolMusic, soundFx = screens.userOptionsVolSoundFx;
            // Music volume starts at full, 1.
            Assert.Equal(1, music);

            // Right at full stays at 1; one Left steps down by 0.125 to 0.875.
            fixture.Press(options, Buttons.DPadRight);
            Assert.Equal(1, screens.userOptionsVolMusic);
            fixture.Press(options, Buttons.DPadLeft);
            Assert.Equal(0.875f, screens.userOptionsVolMusic);
            // Down moves the selection to sound effects, so the two Lefts take 2 × 0.125 = 0.25
            // from it and leave the music at 0.875.
            fixture.Press(options, Buttons.DPadDown);
            fixture.Press(options, Buttons.DPadLeft);
            fixture.Press(options, Buttons.DPadLeft);
            Assert.Equal(soundFx - 0.25f, screens.userOptionsVolSoundFx);
            Assert.Equal(0.875f, screens.userOptionsVolMusic);

            // B cancels and puts back both volumes that were in place when the screen opened.
            fixture.Press(options, Buttons.B);
            Assert.Equal(music, screens.userOptionsVolMusic);
            Assert.Equal(soundFx, screens.userOptionsVolSoundFx);
            fixture.RunUntil(() => fixture.Top<OptionsMenuScreen>() == null);
        }

        [Fact]
        public void CreditsOpenFromTheMainMenuAndContinueClosesThem()
        {
            MainMenuScreen menu = MainMenu();
            fixture.Choose(menu, Strings.menuCredits);
            fixture.Press(fixture.Opened<CreditsMenuScreen>(), Buttons.A);
            fixture.RunUntil(() => fixture.Top<CreditsMenuScreen>() == null && menu.IsActive);
        }

        [Fact]
        public void UnlockFullGameBuysNothingFromTheMenuOrTheGameOverBox()
        {
            // The unlock screen opens and then leaves on its own; the game is still in trial mode
            // afterwards.
            fixture.Choose(MainMenu(), Strings.menuUnlockFullGame);
            Assert.NotNull(fixture.Top<UnlockFullGameMenuScreen>());
            fixture.RunUntil(() => fixture.Top<UnlockFullGameMenuScreen>() == null && fixture.Top<LoadingScreen>() == null);
            Assert.True(Guide.IsTrialMode);

            GameplayScreen gameplay = fixture.StartRun(true);
            fixture.EndRun(gameplay, 0);
            // In trial mode, X on the game over box opens the same unlock screen, which returns to
            // the main menu without buying anything.
            fixture.Press(fixture.Opened<GameOverMenuScreen>(), Buttons.X);
            Assert.NotNull(fixture.Top<UnlockFullGameMenuScreen>());
            fixture.RunUntil(() => fixture.Top<MainMenuScreen>() != null && fixture.Top<LoadingScreen>() == null);
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void StartOrALostPadPausesTheRunAndThePauseMenuResumesOrQuits()
        {
            GameplayScreen gameplay = fixture.StartRun(true);
            // Start opens the pause menu, and A on it resumes the run in the Play state.
            fixture.Press(gameplay, Buttons.Start);
            PauseMenuScreen pause = fixture.Opened<PauseMenuScreen>();
            fixture.Press(pause, Buttons.A);
            fixture.RunUntil(() => fixture.Top<PauseMenuScreen>() == null && gameplay.IsActive);
            Assert.Equal("Play", GameFixture.State(gameplay));

            fixture.Run(() =>
            {
                // A new InputState that marks pad 0 as connected before is passed straight to
                // HandleInput; the run takes this as a lost pad and pauses again.
                InputState input = new InputState();
                input.GamePadWasConnected[0] = true;
                gameplay.HandleInput(input, new GameTime());
            });
            // Quit in the pause menu returns to the main menu and takes the GameplayScreen off the
            // stack.
            fixture.Choose(fixture.Opened<PauseMenuScreen>(), Strings.QuitGame);
            fixture.RunUntil(() => fixture.Top<MainMenuScreen>() != null && fixture.Top<LoadingScreen>() == null);
            Assert.Null(fixture.Top<GameplayScreen>());
        }

        [Fact]
        public void GameOverBoxRetriesGoesToTheMainMenuOrShowsTheHiScores()
        {
            GameplayScreen gameplay = fixture.StartRun(true);
            fixture.EndRun(gameplay, 0);
            // A retries: in trial mode the trial notice and the controls screen are accepted
            // first, and then the same screen is back in GetReady with full energy.
            fixture.Press(fixture.Opened<GameOverMenuScreen>(), Buttons.A);
            fixture.Accept<NoticeTrialMenuScreen>();
            fixture.Accept<ControlsMenuScreen>();
            Assert.Equal("GetReady", GameFixture.State(gameplay));
            Assert.Equal(100, ((GameplayScreen.Player)GameFixture.Get(gameplay, "player")).energy);

            fixture.EndRun(gameplay, 0);
            // B on the game over box goes back to the main menu.
            fixture.Press(fixture.Opened<GameOverMenuScreen>(), Buttons.B);
            fixture.RunUntil(() => fixture.Top<MainMenuScreen>() != null && fixture.Top<LoadingScreen>() == null);

            // In full mode, X on the game over box shows the hi scores instead of the unlock
            // screen.
            Guide.SimulateTrialMode = false;
            try
            {
                gameplay = fixture.StartRun(false);
                fixture.EndRun(gameplay, 0);
                fixture.Press(fixture.Opened<GameOverMenuScreen>(), Buttons.X);
                fixture.Opened<HiScoresMenuScreen>();
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            fixture.ToMainMenu();
        }
    }
}

/*
 * Two tests drive the game's music on the shared fixture's game thread. One plays a cue and runs a
 * fade-out to its end. The other checks that opening the pause menu pauses the playing cue and
 * that the menu's first entry resumes it.
 */
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class AudioTests
    {
        readonly GameFixture fixture;

        public AudioTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void MusicPlaysFadesAndStops()
        {
            // Returns once the game's loop has run a queued action, so the game is up before the
            // music is touched.
            fixture.RunUntil(() => true);
            fixture.Run(() =>
            {
                Music music = fixture.Screens.music;
                music.Play("ARP_Title", 1);
                Assert.True(music.cue.IsPlaying);

                // A fade of 0.001 a millisecond from full volume ends after a second.
                music.StartFadeOut(0.001f, 1);
                // After 500 ms the fade is half done and the cue must still be held; another 600
                // ms brings the total to 1100 ms, past the full second.
                music.Update(500);
                Assert.NotNull(music.cue);
                music.Update(600);
                Assert.Null(music.cue);
            });
        }

        [Fact]
        public void PauseMenuPausesTheMusicAndResumesIt()
        {
            fixture.ToMainMenu();
            PauseMenuScreen pause = null;
            Cue cue = null;
            fixture.Run(() =>
            {
                fixture.Screens.music.Play("ARP_Music_In_Game", 1);
                cue = fixture.Screens.music.cue;
                pause = new PauseMenuScreen();
                fixture.Screens.AddScreen(pause, PlayerIndex.One);
                // Checked in the same action as AddScreen, so adding the screen alone must pause
                // the cue, before the menu has run a frame.
                Assert.True(cue.IsPaused);
            });
            fixture.RunUntil(() => pause.ScreenState == ScreenState.Active);
            fixture.Run(() =>
            {
                // The first entry, invoked directly, must resume the same cue and clear the paused
                // flag.
                pause.menuEntries[0].OnSelectEntry(PlayerIndex.One);
                Assert.True(cue.IsPlaying);
                Assert.False(fixture.Screens.music.paused);
                fixture.Screens.music.Stop();
            });
        }
    }
}

/*
 * Checks what happens to a winning score at the end of a run, through the shared game fixture. The
 * first test ends a trial run 1000 points above the last row of the table and presses A and B on
 * the save screen. It then finds the score in the in-memory table, in a fresh load through
 * HiScoresSaveLoad, and in hiscores.xml under the fixture's storage folder. The second test points
 * STORAGE_DEVICE_PATH at an empty temporary file and clears the storage device. It checks that the
 * same kind of score then reaches game over with no save screen, and that the file stays empty.
 */
using System;
using System.IO;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class HiScoreTests
    {
        readonly GameFixture fixture;

        public HiScoreTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void NewBestIsSavedWhateverIsPressedThenShownAndLoadsAgain()
        {
            GameplayScreen gameplay = fixture.StartRun(true);
            // Beating the last row by 1000 forces a place in the table: if that row holds 500, the
            // run ends on 1500.
            int score = fixture.Screens.hiScores[HiScoresSaveLoad.MaxHiScore - 1].score + 1000;
            string gamertag = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
            fixture.EndRun(gameplay, score);

            SaveHiScoresMenuScreen saving = null;
            fixture.RunUntil(() => (saving = fixture.Top<SaveHiScoresMenuScreen>()) != null);
            // Both buttons are pressed on the save screen before anything is awaited; the score
            // must be saved whichever one the screen acts on.
            fixture.Press(saving, Buttons.A);
            fixture.Press(saving, Buttons.B);
            fixture.RunUntil(() => fixture.Top<HiScoresMenuScreen>() != null && fixture.Top<LoadingScreen>() == null);
            fixture.Run(() => Assert.Contains(fixture.Screens.hiScores, row => row.gamerTag == gamertag && row.score == score));

            StorageDevice device = fixture.Screens.storageDevice;
            // Init comes before Load, so the rows checked next come from storage and not from the
            // table already in memory.
            HiScoresSaveLoad.Init();
            HiScoresSaveLoad.Load(device);
            Assert.Contains(HiScoresSaveLoad.GetDataLoaded(), row => row.gamerTag == gamertag && row.score == score);
            // Checks the file itself, at HiScores/hiscores.xml inside the storage folder, for the
            // score's text.
            Assert.Contains(score.ToString(), File.ReadAllText(Path.Combine(fixture.StorageFolder, "HiScores", "hiscores.xml")));
        }

        [Fact]
        public void WithNoStorageDeviceTheNoticeShowsAndRunsEndWithoutSaving()
        {
            // GetTempFileName creates an empty file, so any write to that path would show in its
            // length.
            string file = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("STORAGE_DEVICE_PATH", file);
            try
            {
                StartMenuScreen start = fixture.ToStartScreen();
                // The device is cleared inside Run, so pressing A has to ask for storage again and
                // meets the no-device notice.
                fixture.Run(() => fixture.Screens.storageDevice = null);
                fixture.Press(start, Buttons.A);
                fixture.Accept<NoDeviceSelectedMenuScreen>();
                fixture.RunUntil(() => fixture.Top<MainMenuScreen>() != null && fixture.Top<LoadingScreen>() == null);

                GameplayScreen gameplay = fixture.StartRun(true);
                fixture.EndRun(gameplay, fixture.Screens.hiScores[HiScoresSaveLoad.MaxHiScore - 1].score + 1000);
                fixture.RunUntil(() => fixture.Top<GameOverMenuScreen>() != null);
                Assert.Null(fixture.Top<SaveHiScoresMenuScreen>());
                // A length still 0 shows nothing was written to that path.
                Assert.Equal(0, new FileInfo(file).Length);
            }
            finally
            {
                // Restores the storage folder and deletes the temporary file even when an assert
                // fails, before the menu is reached.
                Environment.SetEnvironmentVariable("STORAGE_DEVICE_PATH", fixture.StorageFolder);
                File.Delete(file);
            }
            fixture.ToMainMenu();
        }
    }
}

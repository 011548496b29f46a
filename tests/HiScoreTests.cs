using System.IO;
using System.Linq;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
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
        public void NewBestIsSavedThenShownAndLoadsAgain()
        {
            fixture.ToMainMenu();
            HiScoreData[] table = null;
            fixture.Run(() =>
            {
                table = fixture.Screens.hiScores;
                table[HiScoresSaveLoad.MaxHiScore - 1].gamerTag = "runner";
                table[HiScoresSaveLoad.MaxHiScore - 1].score = 123456;
                fixture.Screens.AddScreen(new SaveHiScoresMenuScreen(table, HiScoresSaveLoad.MaxHiScore - 1), PlayerIndex.One);
            });
            fixture.RunUntil(() => fixture.Top<HiScoresMenuScreen>() != null);

            StorageDevice device = fixture.Screens.storageDevice;
            HiScoresSaveLoad.Init();
            Assert.False(HiScoresSaveLoad.Loaded());
            Assert.DoesNotContain(HiScoresSaveLoad.GetDataLoaded(), row => row.gamerTag == "runner");

            HiScoresSaveLoad.Load(device);
            Assert.True(HiScoresSaveLoad.Loaded());
            Assert.Contains(HiScoresSaveLoad.GetDataLoaded(), row => row.gamerTag == "runner" && row.score == 123456);
            Assert.True(File.Exists(Path.Combine(fixture.StorageFolder, "HiScores", "hiscores.xml")));
        }

        [Fact]
        public void DefaultTableIsFullSortedAndBeatable()
        {
            HiScoresSaveLoad.Init();
            HiScoreData[] table = HiScoresSaveLoad.GetDataLoaded();

            Assert.Equal(HiScoresSaveLoad.MaxHiScore, table.Length);
            Assert.All(table, row => Assert.NotNull(row.gamerTag));
            Assert.Equal(table.Select(r => r.score).OrderByDescending(s => s), table.Select(r => r.score));
            Assert.True(table[HiScoresSaveLoad.MaxHiScore - 1].score <= 400);
            Assert.False(HiScoresSaveLoad.CheckStorageDevice(null));
        }
    }
}

using System;
using System.Linq;
using System.Reflection;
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

        static FieldInfo Field(string name)
        {
            return typeof(GameplayScreen).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        void Choose<T>() where T : MenuScreen
        {
            T popup = null;
            fixture.RunUntil(() => (popup = fixture.Top<T>()) != null && popup.IsActive, 60);
            fixture.Run(() => popup.menuEntries[0].OnSelectEntry(PlayerIndex.One));
        }

        GameplayScreen StartRun(bool trial)
        {
            fixture.ToMainMenu();
            fixture.Run(() => LoadingScreen.Load(fixture.Screens, true, PlayerIndex.One, new GameplayScreen()));
            if (trial)
                Choose<NoticeTrialMenuScreen>();
            Choose<ControlsMenuScreen>();
            Assert.Equal(9, ParticleSystems());

            GameplayScreen gameplay = fixture.Top<GameplayScreen>();
            fixture.RunUntil(() => gameplay.IsActive);
            return gameplay;
        }

        /// <summary>
        /// Ends the current level at once, as if its time were up, after setting its number.
        /// </summary>
        void EndLevel(GameplayScreen gameplay, int level)
        {
            fixture.Run(() =>
            {
                Field("level").SetValue(gameplay, level);
                Field("timerLevelDuration").SetValue(gameplay, TimeSpan.FromHours(1));
            });
        }

        /// <summary>
        /// Plays from the main menu, and ends level 6 at once: the level that comes next, or 0
        /// for game over.
        /// </summary>
        int LevelAfterSix(bool trial)
        {
            GameplayScreen gameplay = StartRun(trial);
            EndLevel(gameplay, 6);
            int level = 0;
            fixture.RunUntil(() =>
            {
                level = (int)Field("level").GetValue(gameplay);
                return level == 7 || Field("gameState").GetValue(gameplay).ToString() == "GameOver";
            });
            return level == 7 ? 7 : 0;
        }

        [Fact]
        public void RunningIntoAGapBetweenWagonsDropsThePlayer()
        {
            GameplayScreen gameplay = StartRun(true);
            // Level 5 is the first with gaps between the wagons.
            EndLevel(gameplay, 4);
            fixture.RunUntil(() => (int)Field("level").GetValue(gameplay) == 5);
            // No objects come on, so that nothing else can end the run before a gap does.
            fixture.Run(() =>
            {
                GameObjects objects = (GameObjects)Field("gameObjects").GetValue(gameplay);
                for (SequenceType type = 0; type < SequenceType.max; type++)
                    objects.SetActive(type, false);
            });
            GameplayScreen.Player player = (GameplayScreen.Player)Field("player").GetValue(gameplay);
            fixture.RunUntil(() => player.stateFallDown != 0, 90);
            Assert.Equal(75, player.energy);
            fixture.ToMainMenu();
        }

        [Fact]
        public void TrialEndsAfterLevelSixAndLeavingRemovesParticles()
        {
            Assert.Equal(0, LevelAfterSix(true));

            fixture.ToMainMenu();
            Assert.Equal(0, ParticleSystems());
        }

        [Fact]
        public void FullGamePlaysPastLevelSixWithoutNoticeOrUnlockEntry()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                fixture.RunUntil(() => true);
                fixture.Run(() => Assert.DoesNotContain(Strings.menuUnlockFullGame,
                                                        new MainMenuScreen().menuEntries.Select(e => e.Text)));
                Assert.Equal(7, LevelAfterSix(false));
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

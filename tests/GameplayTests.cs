/*
 * Drives the running game through the shared fixture, starting runs from the main menu and reading
 * or writing private fields of GameplayScreen by name with GameFixture.Get and Set. EmptyRun
 * clears the level's GameObjects and pauses them for an hour, so that only what Meet places
 * reaches the player. It stores gameplay and objects in fields that Meet and the gap test use
 * later, so it must run first in any test that calls them. The checks cover score and energy after
 * each kind of object, lane changes, falling through a gap, camera blending, and whether level 6
 * leads on to level 7 or to game over. Most tests finish with ToMainMenu, so the next test in the
 * collection starts from the menu.
 */
using System;
using System.Linq;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, and each class in it gets the same
    /// fixture through its constructor, so every test here shares one running game.
    /// </summary>
    [Collection("game")]
    public class GameplayTests
    {
        readonly GameFixture fixture;

        public GameplayTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Counts the ParticleSystem components registered with the game: LevelAfterSix expects 9
        /// during a run, and the trial test expects 0 once the player is back at the menu.
        /// </summary>
        int ParticleSystems()
        {
            return fixture.Game.Components.OfType<ParticleSystem>().Count();
        }

        /// <summary>
        /// Ends the current level at once, as if its time were up, after setting its number.
        /// </summary>
        void EndLevel(GameplayScreen gameplay, int level)
        {
            fixture.Run(() =>
            {
                // The level number is written before the timer, so the level that ends is the one
                // given: 4 in the gap test, which then waits for 5.
                GameFixture.Set(gameplay, "level", level);
                GameFixture.Set(gameplay, "timerLevelDuration", TimeSpan.FromHours(1));
            });
        }

        /// <summary>
        /// Plays from the main menu, and ends level 6 at once: the level that comes next, or 0
        /// for game over.
        /// </summary>
        int LevelAfterSix(bool trial)
        {
            GameplayScreen gameplay = fixture.StartRun(trial);
            // Checked during the run so that the later count of zero shows the systems were
            // removed, not that they were never added.
            Assert.Equal(9, ParticleSystems());
            EndLevel(gameplay, 6);
            int level = 0;
            // Reads the level on every pass, so the last value read decides the result: in trial
            // mode the state reaches GameOver while the level is still 6, and 0 is returned.
            fixture.RunUntil(() =>
            {
                level = (int)GameFixture.Get(gameplay, "level");
                return level == 7 || GameFixture.State(gameplay) == "GameOver";
            });
            return level == 7 ? 7 : 0;
        }

        /// <summary>
        /// Each test gets a new instance of the class from xUnit, so these fields never carry over
        /// from one test to the next.
        /// </summary>
        GameplayScreen gameplay;
        GameObjects objects;

        /// <summary>
        /// A run with nothing coming on but what the test puts in the player's way.
        /// </summary>
        GameplayScreen.Player EmptyRun()
        {
            gameplay = fixture.StartRun(true);
            objects = (GameObjects)GameFixture.Get(gameplay, "gameObjects");
            fixture.Run(() =>
            {
                // Reset clears whatever the run had already brought on, and the hour-long pause
                // keeps new sequences from arriving for the rest of the test.
                objects.Reset();
                objects.SetPause(TimeSpan.FromHours(1));
            });
            return (GameplayScreen.Player)GameFixture.Get(gameplay, "player");
        }

        /// <summary>
        /// Puts an object where the player is, at that height, and lets it meet the player.
        /// </summary>
        void Meet(GameplayScreen.Player player, SequenceType type, float y, Func<bool> until)
        {
            // Using the player's own X and Z puts the object in the player's lane and at their
            // place along the track, so only the height y decides whether they meet.
            fixture.Run(() => objects.ActiveSequenceElement(type, new Vector3(player.position.X, y, player.position.Z)));
            fixture.RunUntil(until, 5);
        }

        [Fact]
        public void BarrelsScoreWhenJumpedWithTheirButtonAndHurtWithAnother()
        {
            GameplayScreen.Player player = EmptyRun();

            // A is held until the jump has begun, so the barrel arrives while the player is
            // already in the air.
            fixture.Hold(Keys.A, () => player.stateAddYJump > 0);
            // A green barrel jumped with A is worth 400 points and costs no energy.
            Meet(player, SequenceType.Barrel_A_Green, 26, () => player.score == 400);
            Assert.Equal(100, player.energy);

            // A new jump starts from the run, once the jump has landed and played out.
            fixture.RunUntil(() => GameFixture.Get(gameplay, "currentAnimationType").ToString() == "Run");
            // The same barrel jumped with B takes 25 energy (100 to 75) and gives no points, so
            // the score stays at 400.
            fixture.Hold(Keys.B, () => player.stateAddYJump > 0);
            Meet(player, SequenceType.Barrel_A_Green, 26, () => player.energy < 100);
            Assert.Equal(75, player.energy);
            Assert.Equal(400, player.score);
            fixture.ToMainMenu();
        }

        [Fact]
        public void SwirlInTheAirBreaksABox()
        {
            GameplayScreen.Player player = EmptyRun();

            // The first A starts the jump; the test waits until stateAddYJump reaches 3 before a
            // second A sets swirl in the air.
            fixture.Hold(Keys.A, () => player.stateAddYJump > 0);
            fixture.RunUntil(() => player.stateAddYJump == 3);
            fixture.Hold(Keys.A, () => player.swirl);
            // The box is placed 20 above the player's height at that moment, so only the airborne
            // swirl can reach it, for 150 points and no energy lost.
            Meet(player, SequenceType.Box, player.position.Y + 20, () => player.score > 0);
            Assert.Equal(150, player.score);
            Assert.Equal(100, player.energy);
            fixture.ToMainMenu();
        }

        [Fact]
        public void CoinsScoreAndFoodGivesEnergyBack()
        {
            GameplayScreen.Player player = EmptyRun();

            // A coin at height 28 counts one coin and 10 points.
            Meet(player, SequenceType.Coin, 28, () => player.coinsGet == 1);
            Assert.Equal(10, player.score);

            // Energy is lowered to 50 first so the food's gain can be seen: the Panino brings it
            // from 50 to 56.
            fixture.Run(() => player.energy = 50);
            Meet(player, SequenceType.Panino, 38, () => player.energy > 50);
            Assert.Equal(56, player.energy);
            fixture.ToMainMenu();
        }

        [Fact]
        public void SignsCagesAndCrowsCostEnergy()
        {
            GameplayScreen.Player player = EmptyRun();

            // Each hit is checked against the energy left by the one before: a signal at height 0
            // costs 25 (100 to 75), a cage 25 (75 to 50), a crow 16 (50 to 34).
            Meet(player, SequenceType.Signal_Left, 0, () => player.energy < 100);
            Assert.Equal(75, player.energy);

            // A hit leaves the player out of harm's way for a while.
            fixture.RunUntil(() => player.State == ePlayerState.Play);
            Meet(player, SequenceType.Cage, 60, () => player.energy < 75);
            Assert.Equal(50, player.energy);

            // The same wait as after the signal, so the crow's hit counts.
            fixture.RunUntil(() => player.State == ePlayerState.Play);
            Meet(player, SequenceType.Crow, 30, () => player.energy < 50);
            Assert.Equal(34, player.energy);
            fixture.ToMainMenu();
        }

        [Fact]
        public void StickChangesLane()
        {
            GameplayScreen.Player player = EmptyRun();

            // Holding Right moves the target lane, position_blend, to X 50 first; the position
            // itself then catches up and is compared after rounding, and Left brings both back to
            // 0.
            fixture.Hold(Keys.Right, () => player.position_blend.X == 50);
            fixture.RunUntil(() => Math.Round(player.position.X) == 50);
            fixture.Hold(Keys.Left, () => player.position_blend.X == 0);
            fixture.RunUntil(() => Math.Round(player.position.X) == 0);
            fixture.ToMainMenu();
        }

        [Fact]
        public void RunningIntoAGapBetweenWagonsDropsThePlayer()
        {
            GameplayScreen.Player player = EmptyRun();
            // Level 5 is the first with gaps between the wagons.
            EndLevel(gameplay, 4);
            // The next level must actually have begun before the pause is set again.
            fixture.RunUntil(() => (int)GameFixture.Get(gameplay, "level") == 5);
            // A new level lifts the pause of the objects; it is put back.
            fixture.Run(() => objects.SetPause(TimeSpan.FromHours(1)));
            // The player runs on with nothing in the way until they drop into a gap, which costs
            // 25 energy.
            fixture.RunUntil(() => player.stateFallDown != 0, 90);
            Assert.Equal(75, player.energy);
            fixture.ToMainMenu();
        }

        [Fact]
        public void CameraBlendsTowardItsPlaceWithoutPassingItOnALongFrame()
        {
            // Blended over 100 ms, as the run sets it; the frame takes 250 ms.
            Camera camera = new Camera(new Viewport(0, 0, 1280, 720));
            // A single camera at (0, 100, 1000) looking at the origin, made current and static so
            // that only the motion blend moves it.
            camera.Add("Cam_01", new Vector3(0, 100, 1000), Vector3.Zero, MathHelper.PiOver4, 1, 100000);
            camera.Set("Cam_01");
            camera.Type = CameraType.Static;
            camera.MotionBlendAmount = 100;
            // 250 ms over a 100 ms blend is a ratio of 2.5; that step must be held so the position
            // ends exactly at (0, 100, 1000) and not beyond it.
            camera.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(250)));
            Assert.Equal(new Vector3(0, 100, 1000), camera.Position);
        }

        [Fact]
        public void TrialEndsAfterLevelSixAndLeavingRemovesParticles()
        {
            // In trial mode the end of level 6 leads to game over, so 0 comes back.
            Assert.Equal(0, LevelAfterSix(true));

            fixture.ToMainMenu();
            // Leaving the run for the main menu must take all 9 particle systems off the game's
            // components.
            Assert.Equal(0, ParticleSystems());
        }

        [Fact]
        public void FullGamePlaysPastLevelSixWithoutNoticeOrUnlockEntry()
        {
            // With SimulateTrialMode off, Guide.IsTrialMode reports the full game; the finally
            // block turns it back on so later tests sharing the game run as trial again.
            Guide.SimulateTrialMode = false;
            try
            {
                fixture.RunUntil(() => true);
                // The menu is built inside Run, and in full mode it must not offer the unlock
                // entry.
                fixture.Run(() => Assert.DoesNotContain(Strings.menuUnlockFullGame,
                                                        new MainMenuScreen().menuEntries.Select(e => e.Text)));
                // In the full game the end of level 6 reaches level 7, and no trial notice is left
                // on top.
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

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The real game in its own run loop on a thread of its own, as the device wants every call
    /// from the thread that made it. Tests hand it work with Run, done between two frames.
    /// </summary>
    public class GameFixture : IDisposable
    {
        readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        readonly Thread thread;
        internal GameStateManagementGame Game;
        public readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid());

        class Pump : GameComponent
        {
            readonly ConcurrentQueue<Action> work;

            public Pump(Game game, ConcurrentQueue<Action> work) : base(game)
            {
                this.work = work;
            }

            public override void Update(GameTime gameTime)
            {
                Action action;
                while (work.TryDequeue(out action))
                    action();
            }
        }

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("STORAGE_DEVICE_PATH", StorageFolder);
            thread = new Thread(() =>
            {
                Game = new GameStateManagementGame();
                Game.Components.Add(new Pump(Game, work));
                Game.Run();
                Game.Dispose();
            });
            thread.Start();
        }

        internal ScreenManager Screens
        {
            get { return Game.Components.OfType<ScreenManager>().Single(); }
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Enqueue(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the game's loop stopped");
            }
            if (error != null)
                throw new Exception("on the game's thread", error);
        }

        /// <summary>
        /// Lets the game run until the condition holds, or fails after the timeout.
        /// </summary>
        internal void RunUntil(Func<bool> condition, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            bool met = false;
            while (!met)
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(20);
                Run(() => met = condition());
            }
        }

        /// <summary>
        /// From wherever the game is to the main menu, the first time through the hi-score
        /// loading, as the A button on the start screen does.
        /// </summary>
        internal void ToMainMenu()
        {
            RunUntil(() => Top<LogoMenuScreen>() == null && Top<LoadingScreen>() == null);
            if (Top<MainMenuScreen>() != null)
                return;
            if (Screens.storageDevice == null)
                Run(() => LoadingScreen.Load(Screens, false, PlayerIndex.One, null, new LoadHiScoresMenuScreen()));
            else
                Run(() => LoadingScreen.Load(Screens, false, null, new BackgroundScreen(), new MainMenuScreen()));
            RunUntil(() => Top<MainMenuScreen>() != null && Top<LoadingScreen>() == null);
        }

        /// <summary>
        /// The start screen, as the logo hands on to it, or brought back as the game would.
        /// </summary>
        internal StartMenuScreen ToStartScreen()
        {
            RunUntil(() => Top<LogoMenuScreen>() == null && Top<LoadingScreen>() == null);
            if (Top<StartMenuScreen>() == null)
                Run(() => LoadingScreen.Load(Screens, false, null, null, new StartMenuScreen()));
            RunUntil(() => Top<StartMenuScreen>() != null && Top<LoadingScreen>() == null);
            return Top<StartMenuScreen>();
        }

        /// <summary>
        /// One frame of the pad's buttons, pressed anew, handed to the screen's own HandleInput.
        /// </summary>
        internal void Press(GameScreen screen, params Buttons[] buttons)
        {
            Run(() =>
            {
                InputState input = new InputState();
                input.CurrentGamePadStates[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons);
                screen.HandleInput(input, new GameTime());
            });
        }

        /// <summary>
        /// Moves down from the selected entry to the entry of that text and selects it, as the pad does.
        /// </summary>
        internal void Choose(MenuScreen menu, string entry)
        {
            int index = menu.menuEntries.FindIndex(e => e.Text == entry);
            Assert.True(index >= 0, entry);
            while (menu.selectedEntry != index)
                Press(menu, Buttons.DPadDown);
            Press(menu, Buttons.A);
        }

        /// <summary>
        /// Holds a key, which the virtual pad turns into its button, until the condition holds.
        /// </summary>
        internal void Hold(Keys key, Func<bool> until)
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Run(() => keys.Add(key));
            try
            {
                RunUntil(until);
            }
            finally
            {
                Run(() => keys.Remove(key));
            }
        }

        static FieldInfo Field(string name)
        {
            return typeof(GameplayScreen).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        internal static object Get(GameplayScreen gameplay, string name)
        {
            return Field(name).GetValue(gameplay);
        }

        internal static void Set(GameplayScreen gameplay, string name, object value)
        {
            Field(name).SetValue(gameplay, value);
        }

        internal static string State(GameplayScreen gameplay)
        {
            return Get(gameplay, "gameState").ToString();
        }

        /// <summary>
        /// Waits for the screen to come on and take the input.
        /// </summary>
        internal T Opened<T>(double seconds = 20) where T : GameScreen
        {
            T screen = null;
            RunUntil(() => (screen = Top<T>()) != null && screen.IsActive, seconds);
            return screen;
        }

        /// <summary>
        /// Waits for the popup to come on, then selects its first entry.
        /// </summary>
        internal void Accept<T>() where T : MenuScreen
        {
            Press(Opened<T>(60), Buttons.A);
        }

        /// <summary>
        /// Plays from the main menu through the notices; the countdown ends at once, and play
        /// starts.
        /// </summary>
        internal GameplayScreen StartRun(bool trial)
        {
            ToMainMenu();
            Run(() => LoadingScreen.Load(Screens, true, PlayerIndex.One, new GameplayScreen()));
            if (trial)
                Accept<NoticeTrialMenuScreen>();
            Accept<ControlsMenuScreen>();
            GameplayScreen gameplay = Top<GameplayScreen>();
            RunUntil(() => gameplay.IsActive);
            Run(() => Set(gameplay, "timerGetReady", TimeSpan.FromMilliseconds(1000)));
            RunUntil(() => State(gameplay) == "Play");
            return gameplay;
        }

        /// <summary>
        /// Ends the run with that score, as the game does when the energy runs out.
        /// </summary>
        internal void EndRun(GameplayScreen gameplay, int score)
        {
            Run(() =>
            {
                ((GameplayScreen.Player)Get(gameplay, "player")).score = score;
                typeof(GameplayScreen).GetMethod("SetGameOver", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gameplay, null);
            });
        }

        internal T Top<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        public void Dispose()
        {
            Run(() => Game.Exit());
            thread.Join();
            if (Directory.Exists(StorageFolder))
                Directory.Delete(StorageFolder, true);
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

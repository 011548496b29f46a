using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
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
            if (Screens.storageDevice == null)
                Run(() => LoadingScreen.Load(Screens, false, PlayerIndex.One, null, new LoadHiScoresMenuScreen()));
            else if (Top<MainMenuScreen>() == null)
                Run(() => LoadingScreen.Load(Screens, false, null, new BackgroundScreen(), new MainMenuScreen()));
            RunUntil(() => Top<MainMenuScreen>() != null && Top<LoadingScreen>() == null);
        }

        internal T Top<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        public void Dispose()
        {
            Run(() => Game.Exit());
            thread.Join();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

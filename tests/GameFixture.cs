using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AvatarRailPanic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The real game, created and run frame by frame on a thread of its own, as the device wants
    /// every call from the thread that made it. Tests hand it work with Run.
    /// </summary>
    public class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        internal GameStateManagementGame Game;
        public readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid());

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("STORAGE_DEVICE_PATH", StorageFolder);
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.Start();
            Run(() => Game = new GameStateManagementGame());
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
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception("on the game's thread", error);
        }

        /// <summary>
        /// Runs frames until the condition holds, or fails after the timeout.
        /// </summary>
        internal void RunUntil(Func<bool> condition, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            bool met = false;
            while (!met)
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Run(() =>
                {
                    Game.RunOneFrame();
                    met = condition();
                });
            }
        }

        internal T Top<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

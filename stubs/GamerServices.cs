// Stand-in for the console's gamer services (Microsoft.Xna.Framework.GamerServices), which
// MonoGame lacks: the marketplace answers unpaid (trial), one local profile is signed in on
// PlayerIndex.One, and there is no guide overlay. Nothing here is the console's own service.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Marketplace and overlay stand-in: the game is not bought, so it runs as its trial.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// The only switch of the trial state; only a test sets it.
        /// </summary>
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// No overlay is ever shown here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// There is no marketplace here: nothing is bought and the trial stays in force.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(
            new List<SignedInGamer> { new SignedInGamer(Environment.UserName, PlayerIndex.One) });

        public string Gamertag { get; private set; }

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
        }
    }

    /// <summary>
    /// The int indexer is the position in the list, as on the console; the PlayerIndex one gives
    /// null for a pad with no profile.
    /// </summary>
    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                    if (gamer.PlayerIndex == index)
                        return gamer;
                return null;
            }
        }
    }

    /// <summary>
    /// Pumps nothing; it keeps the game so that the avatar stand-in can reach its device.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        internal static Game CurrentGame;

        public GamerServicesComponent(Game game)
            : base(game)
        {
            CurrentGame = game;
        }
    }

    /// <summary>
    /// An asynchronous call that has finished when it is returned.
    /// </summary>
    internal class CompletedResult : IAsyncResult
    {
        public readonly object Result;

        public CompletedResult(object result, AsyncCallback callback, object state)
        {
            Result = result;
            AsyncState = state;
            if (callback != null)
                callback(this);
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}

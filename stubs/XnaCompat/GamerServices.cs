// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices (the Xbox guide, sign-in and billing
// services), which MonoGame does not have. Sign-in: a local profile, not on Live, that may not
// purchase. Billing: the game is always in trial (unpaid) and the marketplace buys nothing; only a
// test's own call may set SimulateTrialMode to false. The guide overlay is never shown.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible { get { return false; } }

        // Signs the local profile in on up to paneCount connected pads; it is not on Live, so a
        // sign-in that asks for Live signs nobody in.
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (onlineOnly) return;
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four && 0 < paneCount; i++)
            {
                if (!GamePad.GetState(i).IsConnected) continue;
                SignedInGamer.SignIn(i);
                paneCount--;
            }
        }

        // The one local storage device is chosen at once.
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            var result = new DoneResult { AsyncState = state };
            if (callback != null) callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return StorageDevice.Local;
        }

        // The marketplace stand-in buys nothing: the game stays in trial.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        sealed class DoneResult : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    // Pumps the stand-in pad: it is attached at Initialize and follows the keyboard every frame,
    // before the game's InputManager reads the pads.
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public VirtualGamePad Pad { get; } = new VirtualGamePad();

        public override void Initialize()
        {
            base.Initialize();
            Pad.Attach();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Pad.Follow(Keyboard.GetState());
        }
    }

    public class Gamer
    {
        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();

        public static IEnumerable<SignedInGamer> SignedInGamers { get { return signedIn.ToArray(); } }

        public static event EventHandler<SignedInEventArgs> SignedIn;

        // Nothing signs the local profile out.
        public static event EventHandler<SignedOutEventArgs> SignedOut { add { } remove { } }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive { get { return false; } }

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        public GamerPresence Presence { get; } = new GamerPresence();

        internal static void SignIn(PlayerIndex pi)
        {
            if (signedIn.Exists(g => g.PlayerIndex == pi)) return;
            var gamer = new SignedInGamer { PlayerIndex = pi, Gamertag = Environment.UserName };
            signedIn.Add(gamer);
            if (SignedIn != null) SignedIn(null, new SignedInEventArgs(gamer));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
        public bool AllowOnlineSessions { get { return false; } }
    }

    public enum GamerPresenceMode
    {
        None,
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class GamerServicesNotAvailableException : Exception
    {
    }
}

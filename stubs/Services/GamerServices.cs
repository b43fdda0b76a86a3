// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices (written from the game's call sites): nobody signs in, the Guide shows nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    // A call that completed at once; its callback runs shortly after on a worker thread, as the
    // real service calls back from another thread once the Begin call has returned.
    internal sealed class CompletedCall : IAsyncResult
    {
        public object Value;
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return true; } }

        public static IAsyncResult Start(AsyncCallback callback, object state, object value)
        {
            var call = new CompletedCall { AsyncState = state, Value = value };
            if (callback != null)
                Task.Delay(20).ContinueWith(t => callback(call));
            return call;
        }

        public static object End(IAsyncResult result)
        {
            var call = result as CompletedCall;
            if (call == null) throw new ArgumentException("Not a result of this service.", "result");
            if (call.Value is Exception) throw (Exception)call.Value;
            return call.Value;
        }
    }

    public enum MessageBoxIcon { None, Error, Alert }

    public static class Guide
    {
        // Only tests set this: true (the default) plays the game as the unpaid trial.
        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode { get { return SimulateTrialMode; } }
        public static bool IsVisible { get { return false; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly) { }
        public static void ShowMarketplace(PlayerIndex player) { }

        // No box is shown; the call completes with no button chosen.
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return CompletedCall.Start(callback, state, null);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)CompletedCall.End(result);
        }
    }

    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedIn = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers { get { return signedIn; } }
        public string Gamertag { get; internal set; }
        public object Tag { get; set; }
    }

    public sealed class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index] { get { return gamers[(int)index]; } }
    }

    public class SignedInGamer : Gamer
    {
        // Nobody signs in or out here.
        public static event EventHandler<SignedInEventArgs> SignedIn { add { } remove { } }
        public static event EventHandler<SignedOutEventArgs> SignedOut { add { } remove { } }

        internal SignedInGamer() { }

        public PlayerIndex PlayerIndex { get; internal set; }
        public bool IsGuest { get; internal set; }
        public bool IsSignedInToLive { get; internal set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public GameDefaults GameDefaults { get; } = new GameDefaults();

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object state)
        {
            return CompletedCall.Start(callback, state, new GamerProfile());
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return (GamerProfile)CompletedCall.End(result);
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
        /// <summary>
        /// Both privileges are fixed false in this stub, whereas XNA reads them from the signed-in
        /// profile.
        /// </summary>
        public bool AllowOnlineSessions { get { return false; } }
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class GameDefaults
    {
        /// <summary>
        /// Always false in this stub, whereas XNA gives the player's own profile setting.
        /// </summary>
        public bool InvertYAxis { get { return false; } }
    }

    public class GamerProfile
    {
        /// <summary>
        /// Always null in this stub, whereas XNA gives the profile's picture as a texture.
        /// </summary>
        public Texture2D GamerPicture { get { return null; } }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException() : base("This profile is not allowed to do that.") { }
    }
}

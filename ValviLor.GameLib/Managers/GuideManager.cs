/*
 * Wraps XNA's Guide, signed-in gamer and StorageDevice APIs in a game component that registers
 * itself as a service. Two popup screens drive the dialogs: SignInScreen steps through a small
 * per-frame state machine to show the sign-in guide, and StorageScreen starts the asynchronous
 * storage selector and receives the result in FinishSelection, which writes it into the manager's
 * per-player arrays. Sign-in and sign-out events rebuild the gamer table and clear storage for
 * players who are no longer signed in. Device changes, clears and selections set a marker that
 * Update turns into a single StorageChanged event. The screens raise the shared GuideIsVisible
 * flag before opening a dialog, so a second screen waits instead of opening one too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis; 
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using ValviLor.GameLib.Config;

namespace ValviLor.GameLib.Managers
{
    /// <summary>
    /// This class abstracts several common behaviors in
    /// XNA, such as gamer sign ins and StorageDevice selection.
    /// </summary>
    public class GuideManager : GameComponent
    {
        #region Guide Screens for Sign In

        /// <summary>
        /// This class displays the guide screen for gamer sign in.
        /// </summary>
        public class SignInScreen : StackableScreen
        {
            /// <summary>
            /// state is the current step of nextState (0 wait, 1 check, 2 open, 3 close). frames
            /// counts down updates in the wait and close steps.
            /// </summary>
            int paneCount;
            bool onlineOnly;
            int state;
            int frames;
            /// <summary>
            /// A null pi means any local player is enough. A value means that particular player
            /// must be signed in.
            /// </summary>
            PlayerIndex? pi;
            GuideManager gm;

            /// <summary>
            /// If this is true, this overlay will insist on bringing up the dialog box.
            /// </summary>
            public Boolean Insist { get; set; }

            /// <summary>
            /// The screen starts in the wait step with 10 frames, so the check runs only after 10
            /// focused updates.
            /// </summary>
            public SignInScreen(Game game, Int32 paneCount, Boolean onlineOnly, PlayerIndex ? pi)
                :base(game)
            {
                this.paneCount = paneCount;
                this.onlineOnly = onlineOnly;
                this.pi = pi;
                this.IsPopup = true;
                state = 0;
                frames = 10;
            }

            /// <summary>
            /// Initializes the screen.
            /// </summary>
            public override void Initialize()
            {
                base.Initialize();
                // Without a GuideManager service the screen closes at once, because the check and
                // open steps call into it.
                gm = GameHelper.GetService<GuideManager>(Game.Services);
                if (gm == null) Close();
            }

            /// <summary>
            /// This update function drives a state machine for opening and closing
            /// the screen.
            /// </summary>
            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                if (Focus != BollFocus.Mine) return;
                state = nextState(state);
            }

            /// <summary>
            /// Returns the next step from the current one and is called once per focused update.
            /// Example: pi = Two, onlineOnly false, paneCount 1 and Two signed in. After 10 frames,
            /// state 0 gives 1. State 1 then gives 3 without opening the guide, and 10 frames later
            /// the screen leaves.
            /// </summary>
            Int32 nextState(Int32 state)
            {
                if (state == 0) /* Wait */
                {
                    frames--;
                    if (frames <= 0) return 1;
                    return 0;
                }
                if (state == 1) /* Check */
                {
                    // Insist skips every check and always opens the guide.
                    if (Insist) return 2;
                    // With no player given, one of the four players signed in (to Live when
                    // onlineOnly is set) is enough to skip the dialog.
                    if (!pi.HasValue)
                    {
                        for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                            if (onlineOnly ? gm.IsSignedInLive(i) : gm.IsSignedIn(i)) return 3;
                        return 2;
                    }
                    // With a player, the dialog is skipped only when that player is signed in (to
                    // Live if required) and exactly one pane was asked for.
                    if (onlineOnly && !gm.IsSignedInLive(pi.Value)) return 2;
                    if (!gm.IsSignedIn(pi.Value)) return 2;
                    if (paneCount != 1) return 2;
                    return 3;
                }
                if (state == 2) /* Open */
                {
                    // The countdown is reset so the close step waits 10 frames after the dialog is
                    // requested.
                    frames = 10;
                    // While the system guide or another screen's dialog is showing, the screen
                    // stays in this step and retries on the next frame.
                    if (!Guide.IsVisible && !gm.GuideIsVisible)
                    {
                        try
                        {
                            // The shared flag is set before the call so other screens wait, and
                            // the close step clears it. If the call throws, the exception goes to
                            // GuideException and the screen still moves to close instead of
                            // retrying.
                            gm.GuideIsVisible = true;
                            Guide.ShowSignIn(paneCount, onlineOnly);
                        }
                        catch (Exception e)
                        {
                            gm.GuideException = e;
                        }
                        return 3;
                    }
                    else return 2;
                }
                if (state == 3) /* Close */
                {
                    frames--;
                    if (frames <= 0)
                    {
                        Leave();
                        gm.GuideIsVisible = false;
                    }
                    return 3;
                }
                // Any unknown state is treated as the close step.
                return 3;
            }

        }
        #endregion
        #region Guide Screens for Storage
        /// <summary>
        /// This class displays the guide screen for storage device selection
        /// </summary>
        public class StorageScreen : StackableScreen
        {
            /// <summary>
            /// pi chooses the storage slot through map. DidPrompt limits the optional message to
            /// one showing.
            /// </summary>
            PlayerIndex? pi;
            GuideManager gm;
            Boolean DidPrompt;

            /// <summary>
            /// A null or empty prompt skips the MessageScreen, and so does a PromptTimeout of zero
            /// or less.
            /// </summary>
            public String PromptString { get; set; }

            public Single PromptTimeout { get; set; }

            public StorageScreen(Game game, PlayerIndex? pi, String prompt)
                : base(game)
            {
                this.pi = pi;
                this.IsPopup = true;
                this.PromptTimeout = 1.5f;
                this.PromptString = prompt;
            }

            public StorageScreen(Game game, PlayerIndex? pi)
                : this(game, pi, null)
            {
            }

            /// <summary>
            /// Each focused update tests, in order, whether the selector is still needed, and
            /// closes the screen as soon as it is not.
            /// </summary>
            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                if (Focus != BollFocus.Mine) return;
                if (gm == null) gm = GameHelper.GetService<GuideManager>(Game.Services);
                if (gm == null) { Close(); return; }
                // Trial mode blocks storage only when StandardGameOptions.TrialBlocksStorage is
                // set.
                if (StandardGameOptions.TrialBlocksStorage && Guide.IsTrialMode)
                { Close(); return; }
                if (pi.HasValue && !gm.IsSignedIn(pi.Value)) { Close(); return; }
                Int32 index = map(pi);
                // A cancel recorded for this slot closes the screen instead of showing the
                // selector again. ClearStorageDevice and ClearStorageCancels reset it.
                if (gm.sd_cancelled[index]) { Close(); return; }
                // A stored device that is no longer connected is cleared first. The screen then
                // returns, and a later update finds the slot empty.
                if (gm.sd_device[index] != null && !gm.sd_device[index].IsConnected)
                { gm.ClearStorageDevice(pi); return; }
                if (gm.sd_device[index] != null) { Close(); return; }
                // The screen waits while any guide dialog is visible.
                if (Guide.IsVisible || gm.GuideIsVisible) return;
                // The first eligible update only shows the prompt and returns. The selector is
                // attempted on a later focused update.
                if (PromptString != null && PromptString != "" && 0 < PromptTimeout && !DidPrompt)
                {
                    Game.Components.Add(new MessageScreen(Game) { Message = PromptString, Timeout = PromptTimeout });
                    DidPrompt = true;
                    return;
                }
                try
                {
                    // The flag is raised before the async call and cleared in FinishSelection, or
                    // here if the call throws.
                    gm.GuideIsVisible = true;
                    // With a player, the selector is tied to that gamer; without one, the overload
                    // without a player is used. Both report back through FinishSelection.
                    if (pi.HasValue) Guide.BeginShowStorageDeviceSelector(pi.Value, FinishSelection, this);
                    else Guide.BeginShowStorageDeviceSelector(FinishSelection, this);
                }
                catch (Exception e)
                {
                    // On failure the exception is kept, the flag is lowered so other screens are
                    // not blocked, and the screen closes.
                    gm.GuideException = e;
                    gm.GuideIsVisible = false;
                    Close();
                }
            }

            /// <summary>
            /// Callback for the selector. It stores the chosen device in this screen's slot, or
            /// records a cancel when none was chosen. Example: pi null writes slot 4.
            /// </summary>
            protected void FinishSelection(IAsyncResult result)
            {
                StorageDevice storageDevice = Guide.EndShowStorageDeviceSelector(result);
                Int32 index = map(pi);
                gm.sd_device[index] = storageDevice;
                if (storageDevice == null) gm.sd_cancelled[index] = true;
                // StorageChanged is not raised here; the manager's Update raises it on its next
                // frame.
                gm.StorageChangedMarker = true;
                gm.GuideIsVisible = false;
                Close();
            }
        }
        #endregion
      
       
       
        #region Status Data fields
        /// <summary>
        /// This field reports an exception reported by the guide, if any.
        /// </summary>
        public Exception GuideException { get; set; }
        /// <summary>
        /// This field records whether reading data has failed.
        /// </summary>
        public Exception FailedLoad { get; set; }

        /// <summary>
        /// This field records whether saving data has failed.
        /// </summary>
        public Exception FailedSave { get; set; }

        /// <summary>
        /// This field records whether deleting data has failed.
        /// </summary>
        public Exception FailedDelete { get; set; }


        /// <summary>
        /// This event fires when the storage device has changed.
        /// </summary>
        public event EventHandler<EventArgs> StorageChanged;
        /// <summary>
        /// Update resets this marker and raises StorageChanged once, so several changes before one
        /// update give a single event.
        /// </summary>
        private Boolean StorageChangedMarker;

#pragma warning disable 0414
        /// <summary>
        /// Acts as a shared guard on showing guide dialogs. Initialize seeds it from
        /// Guide.IsVisible.
        /// </summary>
        public Boolean GuideIsVisible;
#pragma warning restore 0414

        /// <summary>
        /// Five storage slots: 0–3 for PlayerIndex One–Four, and 4 for requests made with no
        /// player, as map computes. g_signedin has only the four player slots.
        /// </summary>
        bool[] sd_cancelled = new Boolean[5];
        StorageDevice[] sd_device = new StorageDevice[5];
        SignedInGamer[] g_signedin = new SignedInGamer[4];
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public GuideManager(Game game)
            : base(game)
        {
            // Registers itself so both screens can find it through GameHelper.GetService.
            GameHelper.TryAddService<GuideManager>(game.Services, this);
        }

        /// <summary>
        /// Initialization.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Builds the gamer table and subscribes to sign-in events before the first update.
            g_initialize();
            StorageDevice.DeviceChanged += DeviceChanged;
            GuideIsVisible = Guide.IsVisible;
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The static SignedInGamer and StorageDevice events hold a reference to this instance
            // until unsubscribed here.
            base.Dispose(disposing);
            if (disposing)
            {
                g_deinitialize();
                StorageDevice.DeviceChanged -= DeviceChanged;
                GameHelper.RemoveService(Game.Services, typeof(GuideManager), this);
                Game.Components.Remove(this);
            }
        }

        /// <summary>
        /// Update fires the purchase event once the trial has ended and the
        /// storage-changed event when a storage device has changed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Purchased fires on the first update where trial mode is off, and then its handlers
            // are dropped, so each handler runs at most once.
            if (Purchased != null && !Guide.IsTrialMode)
            {
                Purchased(this, new EventArgs());
                Purchased = null;
            }
            if (StorageChangedMarker)
            {
                StorageChangedMarker = false;
                if (StorageChanged != null)
                {
                    StorageChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Maps a player to a storage slot: null gives 4, and One–Four give 0–3. Example:
        /// PlayerIndex.Three gives 2.
        /// </summary>
        static Int32 map(PlayerIndex? pi)
        {
            if (!pi.HasValue) return 4;
            return (Int32)pi.Value;
        }

        /// <summary>
        /// Nulls every slot whose device is no longer connected. It raises the marker even when no
        /// slot changed, and leaves cancel flags as they are.
        /// </summary>
        void DeviceChanged(object sender, EventArgs e)
        {
            for (Int32 i = 0; i < sd_device.Length; i++)
            {
                if (sd_device[i] != null && !sd_device[i].IsConnected)
                    sd_device[i] = null;
            }
            StorageChangedMarker = true;
        }

        /// <summary>
        /// This function retrieves a StorageDevice. That exists if the gamer has gone through
        /// the full dialog and chosen a legitimate device.
        /// </summary>
        [SuppressMessage("Microsoft.Naming","CA1720:IdentifiersShouldNotContainTypeNames",MessageId="pi")]
        public StorageDevice GetStorageDevice(PlayerIndex? pi)
        {
            // Null until the player has finished the selector with a device, and null again after
            // ClearStorageDevice or a disconnect.
            return sd_device[map(pi)];
        }

       
        /// <summary>
        /// Also clears the cancel flag, so a StorageScreen will show the selector again for this
        /// slot.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public void ClearStorageDevice(PlayerIndex? pi)
        {
            sd_device[map(pi)] = null;
            sd_cancelled[map(pi)] = false;
            StorageChangedMarker = true;
        }

        /// <summary>
        /// Clears all five slots, including the no-player slot, and drops every recorded exception.
        /// </summary>
        public void ClearStorageDeviceAll()
        {
            ClearStorageDevice(null);
            ClearStorageDevice(PlayerIndex.One);
            ClearStorageDevice(PlayerIndex.Two);
            ClearStorageDevice(PlayerIndex.Three);
            ClearStorageDevice(PlayerIndex.Four);
            GuideException = FailedLoad = FailedSave = FailedDelete = null;
        }

        /// <summary>
        /// Keeps any chosen devices but lets every slot prompt again.
        /// </summary>
        public void ClearStorageCancels()
        {
            for (Int32 i = 0; i < sd_cancelled.Length; i++) sd_cancelled[i] = false;
        }

        /// <summary>
        /// The container name is the game title, with " - " and the folder appended when a folder
        /// is given; "Saves" gives "&lt;title&gt; - Saves". Returns null when no device is stored
        /// or when opening throws, and a thrown exception is kept in GuideException.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public StorageContainer OpenSC(PlayerIndex? pi, String folder)
        {
            StorageDevice storageDevice = GetStorageDevice(pi);
            if (storageDevice == null) return null;
            String title = StandardGameOptions.GameTitle;
            if (folder != null) title = title + " - " + folder;
            StorageContainer container = null;
            try
            {
                container = storageDevice.OpenContainer(title);
            }
            catch (Exception e)
            {
                GuideException = e;
            }
            return container;
        }


        /// <summary>
        /// Builds the name the same way as OpenSC. Returns false for no device or a thrown delete,
        /// and true once DeleteContainer returns.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public Boolean DeleteSC(PlayerIndex? pi, String folder)
        {
            StorageDevice storageDevice = GetStorageDevice(pi);
            if (storageDevice == null) return false;
            String title = StandardGameOptions.GameTitle;
            if (folder != null) title = title + " - " + folder;
            try
            {
                storageDevice.DeleteContainer(title);
            }
            catch (Exception e)
            {
                GuideException = e;
                return false;
            }
            return true;
        }
        

        #region Signing In

        /// <summary>
        /// Rebuilds the gamer table from scratch on each sign-in change, so stale entries cannot
        /// remain. It then clears storage for each player who is not signed in; slot 4 is never
        /// cleared here.
        /// </summary>
        void g_reinitialize()
        {
            for (Int32 i = 0; i < g_signedin.Length; i++) g_signedin[i] = null;
            foreach (SignedInGamer sig in SignedInGamer.SignedInGamers)
                g_signedin[(Int32)sig.PlayerIndex] = sig;
            for (Int32 i = 0; i < g_signedin.Length; i++)
                if (g_signedin[i] == null)
                    ClearStorageDevice((PlayerIndex)i);
        }

        void g_initialize()
        {
            g_reinitialize();
           
            // Sign-in and sign-out share one handler because it rebuilds the whole table.
            SignedInGamer.SignedIn += g_signevent;
            SignedInGamer.SignedOut += g_signevent;
        }

        void g_signevent(object sender, object e)
        {
            g_reinitialize();
        }

        void g_deinitialize()
        {
            SignedInGamer.SignedIn -= g_signevent;
            SignedInGamer.SignedOut -= g_signevent;

        }
		#endregion



        public event EventHandler<EventArgs> Purchased;

        /// <summary>
        /// The queries below read the table built by g_reinitialize. A player who is not signed in
        /// gives false or null instead of an exception.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public Boolean IsSignedInLive(PlayerIndex pi)
        {
            return g_signedin[(Int32)pi] != null && g_signedin[(Int32)pi].IsSignedInToLive;
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public Boolean IsSignedIn(PlayerIndex pi)
        {
            return g_signedin[(Int32)pi] != null;
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public String Gamertag(PlayerIndex pi)
        {
            if (g_signedin[(Int32)pi] == null) return null;
            return g_signedin[(Int32)pi].Gamertag;
        }


        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public bool AllowPurchase(PlayerIndex pi)
        {
            return g_signedin[(Int32)pi] != null && g_signedin[(Int32)pi].Privileges.AllowPurchaseContent;
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public bool AllowOnline(PlayerIndex pi)
        {
            return g_signedin[(Int32)pi] != null && g_signedin[(Int32)pi].Privileges.AllowOnlineSessions;
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public SignedInGamer GetLocalGamer(PlayerIndex pi)
        {
            return g_signedin[(Int32)pi];
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public void SetPresence(PlayerIndex pi, GamerPresenceMode mode)
        {
            SetPresence(pi, mode, null);
        }

        /// <summary>
        /// Does nothing for a player who is not signed in. A null value sets the mode and leaves
        /// PresenceValue unchanged.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "pi")]
        public void SetPresence(PlayerIndex pi, GamerPresenceMode mode, Int32? value)
        {
            SignedInGamer sig = g_signedin[(Int32)pi];
            if (sig == null) return;
            sig.Presence.PresenceMode = mode;
            if (value != null) 
                sig.Presence.PresenceValue = value.Value;
        }

        /// <summary>
        /// Queues the actions on a new TransitionScreen added to the game's components. When and
        /// how they run is decided by TransitionScreen.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static void QuitAbruptly(Game game, params Func<Game, bool>[] actions)
        {
            TransitionScreen tc = new TransitionScreen(game);
            tc.AddActions(actions);
            game.Components.Add(tc);
        }
       
    }
}

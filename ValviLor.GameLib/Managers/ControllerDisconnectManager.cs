using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ValviLor.GameLib.Managers
{
    /// <summary>
    /// This component raises events when a watched GamePad is connected or disconnected.
    /// </summary>
    public class ControllerDisconnectManager : GameComponent
    {

        /// <summary>
        /// Starts disabled with no watched pads; callers enable it and set watches before any
        /// events fire.
        /// </summary>
        public ControllerDisconnectManager(Game game)
            : base(game)
        {
            GameHelper.TryAddService<ControllerDisconnectManager>(game.Services, this);
            this.watchInx = new bool[4];
            // Update order 20 places it in the update sequence relative to other components by
            // their UpdateOrder values.
            UpdateOrder = 20;
            Enabled = false;
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GameHelper.RemoveService(Game.Services, typeof(ControllerDisconnectManager), this);
                Game.Components.Remove(this);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialization fetches the input manager.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // May be null if no InputManager is registered, in which case Update raises nothing.
            im = GameHelper.GetService<InputManager>(Game.Services);
        }

        /// <summary>
        /// This structure carries the data of a ControllerDisconnect event:
        /// the game time of the update call, the affected player index and
        /// whether the controller is now connected.
        /// </summary>
        public struct ControllerDisconnectEventArgs
        {
            public GameTime gameTime;
            
            public PlayerIndex playerIndex;
            
            public bool connected;

            public ControllerDisconnectEventArgs(GameTime gt, PlayerIndex pi, bool connected)
            {
                gameTime = gt;
                playerIndex = pi;
                this.connected = connected;
            }

            public ControllerDisconnectEventArgs(GameTime gt, int pi, bool connected)
            {
                gameTime = gt;
                playerIndex = (PlayerIndex)pi;
                this.connected = connected;
            }

        }

        /// <summary>
        /// This delegate handles controller disconnects.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">a ControllerDisconnectEventArgs</param> 
        public delegate void ControllerDisconnectEvent(object sender, ControllerDisconnectEventArgs e);

        /// <summary>
        /// This event fires when a watched controller is connected or disconnected.
        /// </summary>
        public event ControllerDisconnectEvent OnControllerDisconnected;

        /// <summary>
        /// This event fires when a watched controller is connected or disconnected.
        /// This version passes the data as separate arguments.
        /// </summary>
        public event Action<GameTime,PlayerIndex,bool> OnControllerDisconnectedEx;

        InputManager im;

        bool[] watchInx;

        /// <summary>
        /// Use this to fetch whether this module is watching for a deactivated controller.
        /// </summary>
        /// <param name="pi">The PlayerIndex to check</param>
        /// <returns>Whether the module is currently watching this index</returns>
        public bool GetWatch(PlayerIndex pi)
        {
            // Index is the PlayerIndex value, 0 to 3.
            return this.watchInx[(int)pi];
        }

        /// <summary>
        /// Use this to control whether this module should watch for a deactivated controller.
        /// </summary>
        /// <param name="pi">The PlayerIndex to check</param>
        /// <param name="watch">Whether to watch the PlayerIndex</param>
        public void SetWatch(PlayerIndex pi, bool watch)
        {
            this.watchInx[(int)pi] = watch;
        }

        /// <summary>
        /// Call the reset function between games to reset all fields,
        /// including the watch settings and the event handlers.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < watchInx.Length; i++)
                watchInx[i] = false;
            Enabled = false;
            // The input manager is dropped here and fetched again when Enabled or UpdateOrder next
            // changes.
            im = null;
            OnControllerDisconnected = null;
            OnControllerDisconnectedEx = null;
        }

        /// <summary>
        /// If Enabled is changed anywhere reset the input manager
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="args">Event arguments</param> 
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender, args);
            // Setting Enabled after Reset fetches the input manager again.
            im = GameHelper.GetService<InputManager>(Game.Services);
        }

        /// <summary>
        /// If UpdateOrder is changed anywhere reset the input manager
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="args">Event arguments</param> 
        protected override void OnUpdateOrderChanged(object sender, EventArgs args)
        {
            base.OnUpdateOrderChanged(sender, args);
            im = GameHelper.GetService<InputManager>(Game.Services);
        }

        /// <summary>
        /// The actual Update method
        /// </summary>
        /// <param name="gameTime">The game timing structure</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Skips the pad comparison entirely when nobody listens.
            if (OnControllerDisconnected == null && OnControllerDisconnectedEx == null)
                return;
            for (int i = 0; i < watchInx.Length && im != null; i++)
            {
                Boolean prev_connect, curr_connect;
                ControllerDisconnectEventArgs args;
                prev_connect = im.PrevGPState(i).IsConnected;
                curr_connect = im.CurrGPState(i).IsConnected;
                // An event fires only on an edge, when connection state differs from the previous
                // frame, and only for watched pads; curr_connect false means the pad was lost.
                if (prev_connect != curr_connect && watchInx[i])
                {
                    if (OnControllerDisconnected != null)
                    {
                        args = new ControllerDisconnectEventArgs(gameTime, (PlayerIndex)i, curr_connect);
                        OnControllerDisconnected(this, args);
                    }
                    if (OnControllerDisconnectedEx != null)
                    {
                        OnControllerDisconnectedEx(gameTime, (PlayerIndex)i, curr_connect);
                    }
                }

            }
        }
    }
}

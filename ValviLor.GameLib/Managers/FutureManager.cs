/*
 * Runs scheduled callbacks at given game times and registers itself as the FutureManager service.
 * Add files a callback under an absolute time in seconds of total game time, merging callbacks
 * that share a time. AddRelative offsets from the time of the last Update. Each Update runs every
 * callback whose time has come, in time order, and then drops those entries.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
#endregion


namespace ValviLor.GameLib.Managers
{
    public class FutureManager : GameComponent
    {
        private Game game;
        /// <summary>
        /// Total game seconds at the most recent Update; it stays 0 until the first one, so
        /// AddRelative works as absolute time before that.
        /// </summary>
        private double lastUpdate = 0;

        public delegate void FutureAction(Game game,GameTime gameTime);
        /// <summary>
        /// Keyed by due time in seconds, so iteration goes from the earliest due entry to the
        /// latest.
        /// </summary>
        private SortedList<double,FutureAction> futures = null;

        public FutureManager(Game game)
            : base(game)
        {
            this.game = game;
            this.futures = new SortedList<double,FutureAction>();
            this.UpdateOrder = 30;
            GameHelper.TryAddService<FutureManager>(game.Services,this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                // Withdraws the service and the component so it is not updated after disposal.
                GameHelper.RemoveService(game.Services,typeof(FutureManager),this);
                Game.Components.Remove(this);
            }
            base.Dispose(disposing);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            int toTrim=0;
            this.lastUpdate = gameTime.TotalGameTime.TotalSeconds;
            // The list is sorted by time, so the scan stops at the first action still in the
            // future; ones due are removed after the loop. The scan runs over a copy, so an action
            // may schedule others, at this update's time or later.
            foreach (var pair in futures.ToList()) {
                if (pair.Key>gameTime.TotalGameTime.TotalSeconds) {
                    break;
                }
                pair.Value(this.game,gameTime);
                toTrim++;
            }
            // When every entry ran, the list is cleared in one step; otherwise the first toTrim
            // entries, the ones that were due, are removed from the front.
            if (toTrim==this.futures.Count()) {
                this.futures.Clear();
            } else {
                for (int i = 0; i < toTrim; i++) {
                    this.futures.RemoveAt(0);
                }
            }
        }

        public double? NextEvent()
        {
            // Returns the earliest scheduled time, or null when nothing is scheduled.
            foreach (var pair in futures) {
                return pair.Key;
            }
            return null;
        }

        public void Add(double when,FutureAction what)
        {
            if (futures.ContainsKey(when)) {
                // Equal times share one entry, so two Adds at 5.0 leave one delegate that runs
                // both callbacks in the order they were added.
                futures[when]=(FutureAction)Delegate.Combine(futures[when],what);
            } else {
                futures[when]=new FutureAction(what.Invoke);
            }
        }

        public void AddRelative(double when,FutureAction what)
        {
            // Example: with the last Update at 12.5 seconds, a delay of 2 schedules the callback
            // for 14.5.
            Add(when+this.lastUpdate,what);
        }
    }
}

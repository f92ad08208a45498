using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ValviLor.GameLib.Managers
{
    /// <summary>
    /// Vibration manager to handle the parsing of vibration arrays: that is timed vibrations in chronological order
    /// Handles up to 4 controllers at the same time
    /// </summary>
    public class VibrationManager : GameComponent
    {
        private List<ControllerEvent> Vibrations;

        public VibrationManager(Game game) : base(game)
        {
            Vibrations = new List<ControllerEvent>(8);
            // Lower UpdateOrder values update first, so at 30 this runs after components with
            // smaller values, such as the InputManager at 10.
            this.UpdateOrder = 30;

            GameHelper.TryAddService<VibrationManager>(game.Services, this);
        }

        protected override void Dispose(bool disposing)
        {
            // The queue is cleared before it is nulled, so the motors get a zero command on the
            // way out.
            if (Vibrations != null) ClearVibrations();
            Vibrations = null;

            if (disposing)
            {
                GameHelper.RemoveService(Game.Services, typeof(VibrationManager), this);

                Game.Components.Remove(this);
            }
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            Vector2 p0lVib = Vector2.Zero;
            Vector2 p1lVib = Vector2.Zero;
            Vector2 p2lVib = Vector2.Zero;
            Vector2 p3lVib = Vector2.Zero;

            float currTime = (float)gameTime.TotalGameTime.TotalSeconds;

            for (int i = 0; i < Vibrations.Count; i++)
            {
                // A negative finalTime marks an event that has not started, so the duration counts
                // from the first Update after AddVibration and not from the call itself.
                if (Vibrations[i].finalTime < 0.0)
                    Vibrations[i] = Vibrations[i].Adjust(currTime);
                if (Vibrations[i].finalTime < currTime)
                {
                    // The index steps back after removal so the element that shifts into slot i is
                    // still visited.
                    Vibrations.RemoveAt(i--);
                    continue;
                }

                // Overlapping events for one player are summed per motor, so 0.5 and 0.3 on the
                // left motor give 0.8.
                switch (Vibrations[i].player)
                {
                    case PlayerIndex.One:
                        p0lVib.X += Vibrations[i].leftMotor;
                        p0lVib.Y += Vibrations[i].rightMotor;
                        break;
                    case PlayerIndex.Two:
                        p1lVib.X += Vibrations[i].leftMotor;
                        p1lVib.Y += Vibrations[i].rightMotor;
                        break;
                    case PlayerIndex.Three:
                        p2lVib.X += Vibrations[i].leftMotor;
                        p2lVib.Y += Vibrations[i].rightMotor;
                        break;
                    case PlayerIndex.Four:
                        p3lVib.X += Vibrations[i].leftMotor;
                        p3lVib.Y += Vibrations[i].rightMotor;
                        break;
                    default:
                        break;
                }
            }
            // All four pads are set every frame, so a pad with no live events is driven to zero
            // rather than left at its last value.
            GamePad.SetVibration(PlayerIndex.One, p0lVib.X, p0lVib.Y);
            GamePad.SetVibration(PlayerIndex.Two, p1lVib.X, p1lVib.Y);
            GamePad.SetVibration(PlayerIndex.Three, p2lVib.X, p2lVib.Y);
            GamePad.SetVibration(PlayerIndex.Four, p3lVib.X, p3lVib.Y);

            base.Update(gameTime);
        }

        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender, args);

            // Disabling only silences the motors; queued events stay and their end times keep
            // running on game time.
            if (Enabled == false)
                StopVibrations();
        }

        /// <summary>
        /// Adds a vibration on the given controller.
        /// </summary>
        /// <param name="duration">Seconds that the vibration should last</param>
        /// <param name="leftMotor">Percentage</param>
        /// <param name="rightMotor">Percentage</param>
        public virtual void AddVibration(PlayerIndex player, float duration, float leftMotor, float rightMotor)
        {
            ControllerEvent c;
            // The -1 sentinel is replaced with the real end time on the next Update.
            c.finalTime = -1.0f;
            c.duration = duration;
            c.leftMotor = leftMotor;
            c.rightMotor = rightMotor;
            c.player = player;

            Vibrations.Add(c);
        }

        /// <summary>
        /// Immediately stops all vibration
        /// </summary>
        public void StopVibrations()
        {
            if (GamePad.GetState(PlayerIndex.One).IsConnected)
                GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
            if (GamePad.GetState(PlayerIndex.Two).IsConnected)
                GamePad.SetVibration(PlayerIndex.Two, 0.0f, 0.0f);
            if (GamePad.GetState(PlayerIndex.Three).IsConnected)
                GamePad.SetVibration(PlayerIndex.Three, 0.0f, 0.0f);
            if (GamePad.GetState(PlayerIndex.Four).IsConnected)
                GamePad.SetVibration(PlayerIndex.Four, 0.0f, 0.0f);
        }

        /// <summary>
        /// Immediately stops and removes all vibration in queue
        /// </summary>
        public void ClearVibrations()
        {
            StopVibrations();
            Vibrations.Clear();
        }

        /// <summary>
        /// A value type, so changes to list entries take effect only when the whole entry is
        /// written back.
        /// </summary>
        struct ControllerEvent
        {
            /// <summary>
            /// This is negative until the first update,
            /// where it is set by Adjust() using the current game time.
            /// </summary>
            public float finalTime;
            /// <summary>
            /// The amount to last for in seconds
            /// </summary>
            public float duration;
            /// <summary>
            /// The player, 1st, 2nd, 3rd, or 4th
            /// </summary>
            public PlayerIndex player;
            /// <summary>
            /// Left motor percentage
            /// </summary>
            public float leftMotor;
            /// <summary>
            /// Right motor precentage
            /// </summary>
            public float rightMotor; 

            public ControllerEvent Adjust(float gameTime)
            {
                // finalTime is an absolute game time: started at 12.0 s with a 0.5 s duration, the
                // event ends at 12.5 s.
                finalTime = gameTime + duration;
                return this;
            }
        }
    }
}

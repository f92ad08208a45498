using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ValviLor.GameLib.Managers
{
    public class InputManager : GameComponent
    {
        /// <summary>
        /// Every per-player array is this long and is indexed by (int)PlayerIndex, from 0 to 3.
        /// </summary>
        public const int MaxLocalInputs = 4;
        private bool[] Consumed;
        /// <summary>
        /// The owner's current Keyboard states
        /// </summary>
        private KeyboardState[] CurrCPStates;
        /// <summary>
        /// The owner's previous Keyboard states
        /// </summary>
        private KeyboardState[] PrevCPStates;
        /// <summary>
        /// The current gamepad state
        /// </summary>
        private GamePadState[] CurrGPStates;
        /// <summary>
        /// The previous gamepad state
        /// </summary>
        private GamePadState[] PrevGPStates;
        /// <summary>
        /// The current Keyboard state
        /// </summary>
        private KeyboardState CurrKBStates;
        /// <summary>
        /// The previous Keyboard state
        /// </summary>
        private KeyboardState PrevKBStates;

        /// <summary>
        /// Initializes a new instance of the InputManager class.
        /// </summary>
        /// <param name="game"></param>
        public InputManager(Game game) : base(game)
        {
            // Set the arrays to the max number of controllers
            CurrCPStates = new KeyboardState[MaxLocalInputs];
            PrevCPStates = new KeyboardState[MaxLocalInputs];
            CurrGPStates = new GamePadState[MaxLocalInputs];
            PrevGPStates = new GamePadState[MaxLocalInputs];
            // Previous is set equal to current so that a key held at startup does not read as a
            // new press.
            CurrKBStates = Keyboard.GetState();
            PrevKBStates = CurrKBStates;
            Consumed = new bool[MaxLocalInputs];

            // Set the service and the update order
            GameHelper.TryAddService<InputManager>(game.Services, this);
            // At 10, this updates before components with higher values, so they read this frame's
            // states.
            UpdateOrder = 10;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GameHelper.RemoveService(Game.Services, typeof(InputManager), this);

                Game.Components.Remove(this);
            }
            base.Dispose(disposing);
        }

        // Keyboard and gamepad states
        public KeyboardState CurrCPState(PlayerIndex pi) { return CurrCPStates[(int)pi]; }
        public GamePadState CurrGPState(PlayerIndex pi) { return CurrGPStates[(int)pi]; }
        public KeyboardState PrevCPState(PlayerIndex pi) { return PrevCPStates[(int)pi]; }
        public GamePadState PrevGPState(PlayerIndex pi) { return PrevGPStates[(int)pi]; }
        public KeyboardState CurrCPState(int pi) { return CurrCPStates[pi]; }
        public GamePadState CurrGPState(int pi) { return CurrGPStates[pi]; }
        public KeyboardState PrevCPState(int pi) { return PrevCPStates[pi]; }
        public GamePadState PrevGPState(int pi) { return PrevGPStates[pi]; }
        public KeyboardState CurrKBState() { return CurrKBStates; }
        public KeyboardState PrevKBState() { return PrevKBStates; }

        public static Vector2 ClampStick(Vector2 stick)
        {
            // Each axis is clamped to ±0.707 and rescaled to ±1, so a diagonal can reach full
            // deflection on both axes: 0.35 becomes about 0.495, and 0.9 becomes 1.
            stick.X = (float)MathHelper.Clamp(stick.X, -0.707f, 0.707f) / 0.707f;
            stick.Y = (float)MathHelper.Clamp(stick.Y, -0.707f, 0.707f) / 0.707f;
            return stick;
        }

        /// <summary>
        /// Calculate the GamePad to use a square to move on with a circle, this
        /// allows for full range motion in all directions while removing the
        /// issue that happens when squares are used for input.
        /// </summary>
        /// <param name="stick">A value coming from GamePad.LeftStick</param>
        /// <returns>A corrected value for the specific controller/player</returns>
        public static Vector2 Circle2Square(Vector2 stick)
        {
            var absNormalized = new Vector2(Math.Abs(stick.X), Math.Abs(stick.Y));
            // The angle is measured from the nearer axis, so it lies between 0 and 45 degrees and
            // its cosine between 1 and about 0.707.
            double angle = absNormalized.X > absNormalized.Y ?
                Math.Atan2(absNormalized.Y, absNormalized.X) :
                Math.Atan2(absNormalized.X, absNormalized.Y);

            // Dividing by the cosine stretches the circle onto a square: (0.707, 0.707) is at 45
            // degrees and becomes about (1, 1). A zero stick gives an angle of 0 and stays zero.
            stick.X = stick.X / (float)Math.Cos(angle);
            stick.Y = stick.Y / (float)Math.Cos(angle);

            return stick;
        }

        /// <summary>
        /// Curve the normalized input to be more exact in the middle, or larger
        /// in the middle.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="curve">
        /// Less than one increases the size, Equal to one does nothing,
        /// more than one decreases the size
        /// </param>
        /// <returns></returns>
        public static Vector2 CurveInput(Vector2 input, float curve)
        {
            Vector2 p;
            // The power is applied to the magnitude and the sign is restored afterwards, so
            // negative input keeps its direction: 0.5 with a curve of 2 gives 0.25, and -0.5 gives
            // -0.25.
            p.X = (float)Math.Pow(Math.Abs(input.X), curve);
            p.Y = (float)Math.Pow(Math.Abs(input.Y), curve);
            input.X = p.X * Math.Sign(input.X);
            input.Y = p.Y * Math.Sign(input.Y);
            return input;
        }

        public override void Update(GameTime gameTime)
        {
            // The states are shifted before the new reads, so Prev always holds the last frame's
            // state and press checks see one transition per frame.
            PrevKBStates = CurrKBStates;
            CurrKBStates = Keyboard.GetState();
            for (int i = 0; i < MaxLocalInputs; i++)
            {
                PrevGPStates[i] = CurrGPStates[i];
                PrevCPStates[i] = CurrCPStates[i];
                CurrGPStates[i] = GamePad.GetState((PlayerIndex)i);
                CurrCPStates[i] = Keyboard.GetState((PlayerIndex)i);
                // Consumption and Consumer last for a single frame and are reset here, but Grab
                // persists until someone clears it.
                Consumed[i] = false;
            }
            Consumer = null;

            PrevTotalSeconds = CurrTotalSeconds;
            // Both time values are snapshots of total game time taken at this component's Update.
            CurrTotalSeconds = gameTime.TotalGameTime.TotalSeconds;

            base.Update(gameTime);
        }

        /// <summary>
        /// A controller is only supported if it is connected and is one of following:
        /// * GamePadType.GamePad
        /// * GamePadType.ArcadeStick
        /// * GamePadType.FlightStick
        /// </summary>
        /// <returns></returns>
        public virtual bool IsSupported(PlayerIndex controllingPlayer)
        {
            GamePadState gp = GamePad.GetState(controllingPlayer);
            // Connection is checked first, so capabilities are queried only for a connected pad.
            if (!gp.IsConnected)
                return false;

            GamePadType gpt = GamePad.GetCapabilities(controllingPlayer).GamePadType;
            return (gpt == GamePadType.GamePad ||
                gpt == GamePadType.ArcadeStick ||
                gpt == GamePadType.FlightStick);
        }

        /// <summary>
        /// The previous frame's total update time, in seconds.
        /// </summary>
        public double PrevTotalSeconds
        {
            get;
            private set;
        }
        /// <summary>
        /// The current frame's total update time, in seconds.
        /// </summary>
        public double CurrTotalSeconds
        {
            get;
            private set;
        }

        /// <summary>
        /// Checks for a new key press on the keyboard of the specified player.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="controllingPlayer">
        /// Optional index specifying which player to read inputs for.
        /// If this is null, it will accept input from any player.
        /// </param>
        /// <param name="playerIndex">
        /// Which player the press was found for
        /// </param>
        /// <returns></returns>
        public bool IsNewCPPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // With a player given, only that player is checked. With null, players One to Four are
            // tried in order, and the first press found sets playerIndex; if none is found,
            // playerIndex is left as Four.
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;
                KeyboardState a = CurrCPState(playerIndex);
                return a.IsKeyDown(key) && PrevCPState(playerIndex).IsKeyUp(key);
            }
            else
            {
                // Accept input from any player.
                return (IsNewCPPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewCPPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewCPPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewCPPress(key, PlayerIndex.Four, out playerIndex));
            }
        }
        /// <summary>
        /// Checks for a press action by the specified player.
        /// </summary>
        /// <param name="button"></param>
        /// <param name="controllingPlayer">
        /// Optional index specifying which player to read inputs for.
        /// If this is null, it will accept input from any player.
        /// </param>
        /// <param name="playerIndex">
        /// Which player the press was found for
        /// </param>
        /// <returns></returns>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Follows the same rule as IsNewCPPress: null tries the players in order and reports
            // the first new press.
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;
                GamePadState a = CurrGPState(playerIndex);
                return a.IsButtonDown(button) && PrevGPState(playerIndex).IsButtonUp(button);
            }
            else
            {
                // Accept input from any player.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }
        /// <summary>
        /// Checks for a press on the Keyboard itself, which is a different system
        /// than is assigned to each player.  The reason is simple: the "super"
        /// configuration does not exist with keyboards.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsNewKeyPress(Keys key)
        {
            KeyboardState a = CurrKBState();
            // Reads the shared keyboard state, which is separate from the per-player keyboard
            // arrays.
            return a.IsKeyDown(key) && PrevKBState().IsKeyUp(key);
        }

        /// <summary>
        /// Has the specified controller been consumed (continuing button/key presses),
        /// *OR* if any controller has been consumed?
        /// </summary>
        /// <param name="controller"></param>
        /// <returns></returns>
        public bool IsConsumed(PlayerIndex? controller)
        {
            // Null asks whether any controller is consumed, rather than a specific one.
            if (controller == null)
                return this.AnyConsumed();

            return Consumed[(int)controller];
        }
        /// <summary>
        /// Has any controller been consumed for this frame (continuing button/key presses)?
        /// </summary>
        /// <returns></returns>
        public bool AnyConsumed()
        {
            for (int i = 0; i < MaxLocalInputs; i++)
                if (Consumed[i])
                    return true;

            return false;
        }
        /// <summary>
        /// Sets the controller to be consumed. "null" value assumes
        /// all controllers are consumed
        /// </summary>
        /// <param name="controller"></param>
        public void DidConsume(PlayerIndex? controller)
        {
            if (controller != null)
            {
                Consumed[(int)controller] = true;
                return;
            }

            // Null marks all four controllers as consumed.
            for (int i = 0; i < MaxLocalInputs; i++)
                Consumed[i] = true;
        }

        /// <summary>
        /// Grab a player for themselves, this Player will have complete control
        /// of this game session, and they will only be controllable by themselves.
        /// Do this AFTER Consumer == null.
        /// </summary>
        public PlayerIndex? Grab
        {
            get;
            set;
        }

        /// <summary>
        /// A Player "Boll" which has consumed their console commands, no others
        /// may take over control of the game from this frame on.
        /// </summary>
        public Boll Consumer
        {
            get;
            set;
        }

        public bool IsConnected(PlayerIndex? grab)
        {
            // The order of checks is the explicit player first, then the grabbing player, and only
            // then whether any pad is connected.
            if (grab != null)
            {
                GamePadState gps = this.CurrGPState(grab.Value);
                return gps.IsConnected;
            }

            if (this.Grab != null)
            {
                GamePadState gps = this.CurrGPState(this.Grab.Value);
                return gps.IsConnected;
            }

            for (PlayerIndex player = PlayerIndex.One; player <= PlayerIndex.Four; player++)
            {
                GamePadState gps = this.CurrGPState(player);
                if (gps.IsConnected)
                    return true;
            }
            return false;
        }
    }
}

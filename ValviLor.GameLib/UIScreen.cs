/*
 * Turns newly pressed configured keys and gamepad buttons into a single UIInput value per frame
 * for derived screens to read. Update first copies the stack focus into Input. Only while the
 * screen holds focus does it run each check, in a fixed order, so when several inputs arrive
 * together the last matching check wins. Each match also records which player pressed it as the
 * input grab.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviLor.GameLib.Config;
#endregion

namespace ValviLor.GameLib {
    /// <summary>
    /// Base screen that turns configured key and button presses
    /// into user interface input.
    /// </summary>
    public class UIScreen : StackableScreen {

        #region enum

        /// <summary>
        /// Update casts the screen's focus value to this type, so the numeric order of the leading
        /// members is significant.
        /// </summary>
        public enum UIInput {
            NotMe,
            Disposed,
            Disconnected,
            Idle,
            Up,
            Down,
            Left,
            Right,
            Accept,
            Cancel,
            Start,
            Back,
            Yellow,
            Blue,
            Debug,
        }

        #endregion

        #region Initialization

        public UIScreen(Game game) : base(game) {
        }

        public override void Initialize() {
            base.Initialize();
        }

        /// <summary>
        /// The input for this frame, which derived screens read after base.Update. It holds the
        /// focus value cast to UIInput unless one of the checks replaced it.
        /// </summary>
        protected UIInput Input;
        protected UISoundManager Sounds;

        #endregion

        protected override void LoadContent() {
            base.LoadContent();

            Sounds = GameHelper.GetService<UISoundManager>(Game.Services);
        }

        protected override void UnloadContent() {
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            // Without focus, Input stays the cast focus value, so no derived handler sees a button
            // input.
            Input = (UIInput)Focus;

            if (Focus == BollFocus.Mine) {
                // Each matching check overwrites Input, so when several inputs are pressed in one
                // frame, the one checked last wins and Debug beats all the others.
                CheckAccept();
                CheckCancel();
                CheckUp();
                CheckDown();
                CheckLeft();
                CheckRight();
                CheckStart();
                CheckBack();
                CheckBlue();
                CheckYellow();
                CheckDebug();

                // When this is the FirstSBoll screen and nothing was pressed, the player grab set
                // by Check is released.
                if (FirstSBoll && Input == UIInput.Idle)
                    im.Grab = null;
                
            }
        }

        /// <summary>
        /// Returns true on the first configured key or button newly pressed this frame. Keys are
        /// tested before buttons, and either records the player index that pressed it.
        /// </summary>
        bool Check(Keys[] keys, Buttons[] buttons) {
            PlayerIndex pi;

            // Keys are matched through IsNewCPPress against this screen's Controller, and the
            // first match ends the search.
            for (int i = 0; i < keys.Length; i++)
                if (im.IsNewCPPress(keys[i], Controller, out pi))
                {
                    // Records which player pressed the input, so that player becomes the grab.
                    im.Grab = pi;

                    return true;
                }

            for (int i = 0; i < buttons.Length; i++)
                if (im.IsNewButtonPress(buttons[i], Controller, out pi))
                {
                    im.Grab = pi;

                    return true;
                }

            return false;
        }

        void CheckAccept() {
            if (Check(UIControl.AcceptKeys, UIControl.AcceptButtons))
                Input = UIInput.Accept;
        }
        void CheckCancel() {
            if (Check(UIControl.CancelKeys, UIControl.CancelButtons))
                Input = UIInput.Cancel;
        }
        void CheckUp() {
            if (Check(UIControl.UpKeys, UIControl.UpButtons))
                Input = UIInput.Up;
        }
        void CheckDown() {
            if (Check(UIControl.DownKeys, UIControl.DownButtons))
                Input = UIInput.Down;
        }
        void CheckLeft() {
            if (Check(UIControl.LeftKeys, UIControl.LeftButtons))
                Input = UIInput.Left;
        }
        void CheckRight() {
            if (Check(UIControl.RightKeys, UIControl.RightButtons))
                Input = UIInput.Right;
        }
        void CheckStart() {
            if (Check(UIControl.StartKeys, UIControl.StartButtons))
                Input = UIInput.Start;
        }
        void CheckBack() {
            if (Check(UIControl.BackKeys, UIControl.BackButtons))
                Input = UIInput.Back;
        }

        void CheckBlue() {
            if (Check(UIControl.BlueKeys, UIControl.BlueButtons))
                Input = UIInput.Blue;
        }
        void CheckYellow() {
            if (Check(UIControl.YellowKeys, UIControl.YellowButtons))
                Input = UIInput.Yellow;
        }
        void CheckDebug() {
            if (Check(UIControl.DebugKeys, UIControl.DebugButtons))
                Input = UIInput.Debug;
        }
        void CheckDisconnected() {
            if (!im.IsConnected(null))
                Input = UIInput.Disconnected;
        }
    }
}

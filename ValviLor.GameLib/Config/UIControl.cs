#region File Description
//-----------------------------------------------------------------------------
// Control mappings used throughout the UI code 
//-----------------------------------------------------------------------------
#endregion

using Microsoft.Xna.Framework.Input;

namespace ValviLor.GameLib.Config
{
    /// <summary>
    /// Each action is a pair of arrays, one of keyboard keys and one of gamepad buttons. The arrays
    /// are mutable statics, so a binding can be added or replaced at runtime by changing the array
    /// contents or the field.
    /// </summary>
    public static class UIControl
    {
        public static Keys[] AcceptKeys = { Keys.Enter };

        public static Buttons[] AcceptButtons = { Buttons.A };

        /// <summary>
        /// Escape is bound here and also in BackKeys. The two arrays are separate, so rebinding one
        /// leaves the other unchanged.
        /// </summary>
        public static Keys[] CancelKeys = { Keys.Escape };

        public static Buttons[] CancelButtons = { Buttons.B };

        public static Keys[] UpKeys = { Keys.Up };

        /// <summary>
        /// Up accepts the D-pad and both thumbsticks. Down, Left and Right follow the same
        /// three-button pattern.
        /// </summary>
        public static Buttons[] UpButtons = 
        { 
            Buttons.DPadUp, 
            Buttons.LeftThumbstickUp, 
            Buttons.RightThumbstickUp 
        };
        
        public static Keys[] DownKeys = { Keys.Down };

        public static Buttons[] DownButtons = 
        { 
            Buttons.DPadDown, 
            Buttons.LeftThumbstickDown, 
            Buttons.RightThumbstickDown 
        };
        
        public static Keys[] LeftKeys = { Keys.Left };
        
        public static Buttons[] LeftButtons = 
        { 
            Buttons.DPadLeft, 
            Buttons.LeftThumbstickLeft, 
            Buttons.RightThumbstickLeft 
        };

        public static Keys[] RightKeys = { Keys.Right };

        public static Buttons[] RightButtons = 
        { 
            Buttons.DPadRight, 
            Buttons.LeftThumbstickRight, 
            Buttons.RightThumbstickRight 
        };

        /// <summary>
        /// Start uses Space on the keyboard, not Enter, so it stays apart from AcceptKeys.
        /// </summary>
        public static Keys[] StartKeys = { Keys.Space };
        
        public static Buttons[] StartButtons = { Buttons.Start };

        public static Keys[] BackKeys = { Keys.Escape };
       
        public static Buttons[] BackButtons = { Buttons.Back };


        /// <summary>
        /// The Yellow and Blue actions have empty key arrays, so they have only a gamepad button.
        /// </summary>
        public static Keys[] YellowKeys = { };

        public static Buttons[] YellowButtons = { Buttons.Y };

        public static Keys[] BlueKeys = { };

        public static Buttons[] BlueButtons = { Buttons.X };


        
        public static Keys[] DebugKeys = { Keys.F6 };

        /// <summary>
        /// LeftStick is the press of the left thumbstick, not one of its directions.
        /// </summary>
        public static Buttons[] DebugButtons = { Buttons.LeftStick, };
    }
}

#region File Description
//-----------------------------------------------------------------------------
// Standard text colors 
//-----------------------------------------------------------------------------
#endregion

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValviLor.GameLib.Config
{
    /// <summary>
    /// Text colors for UI drawing. The fields are mutable statics, so a value assigned at runtime
    /// is what every later reader gets.
    /// </summary>
    public static class UIColor
    {
        
        public static Color Title = Color.White;

        public static Color Unselected = Color.LightGray;

        public static Color Primary = Color.DeepPink;

        public static Color Secondary = Color.Yellow;

        /// <summary>
        /// Notation is black, unlike the light or bright colors above it.
        /// </summary>
        public static Color Notation = Color.Black;
    }
}

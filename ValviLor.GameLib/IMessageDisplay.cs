/*
 * Declares a component that is drawn and updated, and accepts a message string with extra
 * parameter objects.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ValviLor.GameLib
{
    public interface IMessageDisplay : IDrawable, IUpdateable
    {
        void ShowMessage(string message, params object[] parameters);
    }
}

/*
 * Declares how a menu screen's title and entries get position, origin, scale, rotation and alpha
 * at a game time.
 */
using Microsoft.Xna.Framework;

namespace ValviLor.GameLib
{
    public interface MenuTransitionType
    {
        void TitlePos(MenuScreen ms, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha);
        void EntryPos(MenuScreen ms, MenuEntry me, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha);
        /// <summary>
        /// Returns an instance of this transition for the given screen.
        /// </summary>
        MenuTransitionType CloneFor(MenuScreen ms);
    }
}

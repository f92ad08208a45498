using Microsoft.Xna.Framework;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Transition that grows the title and entries from nothing while turning them through a fixed
    /// angle to rest.
    /// </summary>
    public class MenuTransitionTwirl : MenuTransitionType
    {
        public MenuTransitionTwirl()
        { }

        /// <summary>
        /// TransitionPosition is the scale and rotation; the screen opens ccw and shrink.
        /// The other Params fill in when position is zero.
        /// </summary>
        /// <param name="ms">ignored</param>
        /// <param name="gt">ignored</param>
        /// <param name="Position">should be zero</param>
        /// <param name="Origin">should be zero</param>
        /// <param name="Scale">should be 0,0 until done, then 1,1</param>
        /// <param name="Rotation">should be 30 until done, then zero</param>
        /// <param name="Alpha">should be 0 until done, then 1</param>
        public void TitlePos(MenuScreen ms, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
        {
            Position = Vector2.Zero;
            Origin = Vector2.Zero;
            Scale = new Vector2(ms.TransitionPosition, ms.TransitionPosition);
            // Rotation goes from 30 at position 0 to 0 at position 1; XNA reads it as radians, so
            // it is several full turns.
            Rotation = 30 - ms.TransitionPosition * 30;
            Alpha = ms.TransitionPosition;
        }

        /// <summary>
        /// TransitionPosition is the scale and rotation; the screen opens ccw and shrink.
        /// The other Params fill in when position is zero.
        /// </summary>
        /// <param name="ms">ignored</param>
        /// <param name="gt">ignored</param>
        /// <param name="Position">half the size of the entry's text</param>
        /// <param name="Origin">half the size of the entry's text</param>
        /// <param name="Scale">should be 0,0 until done, then 1,1</param>
        /// <param name="Rotation">should be 30 until done, then zero</param>
        /// <param name="Alpha">should be 0 until done, then 1</param>
        public void EntryPos(MenuScreen ms, MenuEntry me, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
        {
            // Half the text size as both Position and Origin, so each entry spins and scales
            // around its centre.
            Vector2 size = ms.entryFont.MeasureString(me.Text) / 2;
            Position = size;
            Origin = size;
            Scale = new Vector2(ms.TransitionPosition, ms.TransitionPosition);
            Rotation = 30 - ms.TransitionPosition * 30;
            Alpha = ms.TransitionPosition;
        }

        /// <summary>
        /// Given that the state is shared across all users, create a new one for a new user.
        /// </summary>
        /// <param name="ms"></param>
        /// <returns>A new transition for the msg.</returns>
        public MenuTransitionType CloneFor(MenuScreen ms)
        {
            // Holds no state, so one instance can be shared by every screen.
            return this;
        }
    }
}

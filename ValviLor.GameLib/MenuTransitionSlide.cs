using System;
using Microsoft.Xna.Framework;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Transition that drops the title in from above and slides entries sideways, fading as the
    /// square of TransitionPosition.
    /// </summary>
    public class MenuTransitionSlide : MenuTransitionType
    {
        public MenuTransitionSlide()
        { }

        /// <summary>
        /// TransitionPosition says where to place upper left corner.
        /// The other Params fill in when position is zero.
        /// </summary>
        /// <param name="ms">ignored</param>
        /// <param name="gt">ignored</param>
        /// <param name="Position">should be zero</param>
        /// <param name="Origin">should be zero</param>
        /// <param name="Scale">should be 1,1</param>
        /// <param name="Rotation">should be zero</param>
        /// <param name="Alpha">should be 1 until done, then zero</param>
        public void TitlePos(MenuScreen ms, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
        {
            // Ease curve: at TransitionPosition 0.5, x is 0.75, so the title sits three quarters
            // of TitlePosition.Y above its resting place.
            float x = 1 - (float)Math.Pow(ms.TransitionPosition, 2);
            Position = new Vector2(0, -x * ms.TitlePosition.Y);
            Origin = Vector2.Zero;
            Scale = Vector2.One;
            Rotation = 0;
            Alpha = ms.TransitionPosition * ms.TransitionPosition;
        }

        /// <summary>
        /// TransitionPosition says which column the entry is in.
        /// The other Params fill in when position is zero.
        /// </summary>
        /// <param name="ms">ignored</param>
        /// <param name="gt">ignored</param>
        /// <param name="Position">should be zero</param>
        /// <param name="Origin">should be zero</param>
        /// <param name="Scale">should be 1,1</param>
        /// <param name="Rotation">should be zero</param>
        /// <param name="Alpha">should be 1 until done, then zero</param>
        public void EntryPos(MenuScreen ms, MenuEntry me, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
        {
            float x = 1 - (float)Math.Pow(ms.TransitionPosition, 2);
            Position = Vector2.Zero;
            // At exactly 1 the entries rest in place; the offset only applies mid-transition.
            if (ms.TransitionPosition != 1)
            {
                // Incoming entries start up to 256 pixels to the left; leaving entries go up to
                // 512 to the right, so the exit travels further.
                if (ms.DrawAction == StackableScreen.ScreenAction.Draw) // incoming
                    Position = new Vector2(-x * 256, 0);
                else // leaving
                    Position = new Vector2(x * 512, 0);
            }
            Origin = Vector2.Zero;
            Scale = Vector2.One;
            Rotation = 0;
            Alpha = ms.TransitionPosition * ms.TransitionPosition;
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

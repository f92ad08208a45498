using Microsoft.Xna.Framework;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Transition with no movement: the title and entries only fade in with TransitionPosition.
    /// </summary>
    public class MenuTransitionNone : MenuTransitionType
    {
        public MenuTransitionNone()
        { }

        /// <summary>
        /// TransitionPosition says how long to simply skip the title. When Position says not zero, the
        /// other params justify the title on the screen.
        /// </summary>
        /// <param name="ms">ignored</param>
        /// <param name="gt">ignored</param>
        /// <param name="Position">should be zero</param>
        /// <param name="Origin">should be zero</param>
        /// <param name="Scale">should be 1,1</param>
        /// <param name="Rotation">should be zero</param>
        /// <param name="Alpha">follows TransitionPosition</param>
        public void TitlePos(MenuScreen ms, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
        {
            Position = Vector2.Zero;
            Origin = Vector2.Zero;
            Scale = Vector2.One;
            Rotation = 0;
            // Linear fade: alpha equals TransitionPosition, so 0.5 draws at half opacity.
            Alpha = ms.TransitionPosition; // hide
        }

        /// <summary>
        /// TransitionPosition says how long to simply skip the title. When Position says not zero, the
        /// other params justify the title on the screen.
        /// </summary>
        /// <param name="ms">ignored</param>
        /// <param name="me">ignored</param>
        /// <param name="gt">ignored</param>
        /// <param name="Position">should be zero</param>
        /// <param name="Origin">should be zero</param>
        /// <param name="Scale">should be 1,1</param>
        /// <param name="Rotation">should be zero</param>
        /// <param name="Alpha">follows TransitionPosition</param>
        public void EntryPos(MenuScreen ms, MenuEntry me, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
        {
            Position = Vector2.Zero;
            Origin = Vector2.Zero;
            Scale = Vector2.One;
            Rotation = 0;
            Alpha = ms.TransitionPosition; // hide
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

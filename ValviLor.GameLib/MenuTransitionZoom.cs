using System.Linq;
using Microsoft.Xna.Framework;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Transition that scales the title and entries: small to full size on first appearance and on
    /// leaving, large down to full size when returning from hidden.
    /// </summary>
    public class MenuTransitionZoom : MenuTransitionType
    {
        /// <summary>
        /// Per-screen state set once the screen has been hidden, so CloneFor must give each screen
        /// its own instance.
        /// </summary>
        private bool sawHide;

        public MenuTransitionZoom()
        { }

        /// <summary>
        /// Grows from 0 to 1; at 0.5 the scale is 0.25.
        /// </summary>
        float getSmall(float TransitionPosition)
        {
            return TransitionPosition * TransitionPosition;
        }

        /// <summary>
        /// Shrinks from 21 to 1; at 0.5 the scale is 16.
        /// </summary>
        float getBig(float TransitionPosition)
        {
            return 21 - TransitionPosition * TransitionPosition * 20;
        }

        /// <summary>
        /// TransitionPosition is the scale; the screen opens from the other away (under it) and away (go to) it.
        /// The other Params fill in when position is zero.
        /// </summary>
        /// <param name="ms">ignored</param>
        /// <param name="gt">ignored</param>
        /// <param name="Position">should be zero</param>
        /// <param name="Origin">should be zero</param>
        /// <param name="Scale">should be 1,1 until done, then zero</param>
        /// <param name="Rotation">should be zero</param>
        /// <param name="Alpha">should be 1</param>
        public void TitlePos(MenuScreen ms, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
        {
            // Only TitlePos records the hide, so entries read a flag that is set when the title is
            // drawn.
            if (ms.DrawAction == StackableScreen.ScreenAction.Hide)
                sawHide = true;

            float zoom;
            // && binds tighter than ||: Leave always zooms small, Draw zooms small only before any
            // hide.
            if (ms.DrawAction == StackableScreen.ScreenAction.Leave || ms.DrawAction == StackableScreen.ScreenAction.Draw && !sawHide)
                zoom = getSmall(ms.TransitionPosition);
            else
                zoom = getBig(ms.TransitionPosition);
            Position = Vector2.Zero;
            Origin = Vector2.Zero;
            Scale = new Vector2(zoom, zoom);
            Rotation = 0;
            Alpha = ms.TransitionPosition * ms.TransitionPosition;
        }

        /// <summary>
        /// TransitionPosition is the scale; the screen opens from the other away (under it) and away (go to) it.
        /// The other Params fill in when position is zero.
        /// </summary>
        public void EntryPos(MenuScreen ms, MenuEntry me, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
        {
            float zoom;
            if (ms.DrawAction == StackableScreen.ScreenAction.Leave || ms.DrawAction == StackableScreen.ScreenAction.Draw && !sawHide)
                zoom = getSmall(ms.TransitionPosition);
            else
                zoom = getBig(ms.TransitionPosition);

            // Position and Origin are both half the text size, so the entry scales around its
            // centre and stays where it would be drawn unscaled.
            Vector2 v = ms.entryFont.MeasureString(me.Text) / 2;
            Position = v; // since scaling is around Origin
            Origin = v;
            Scale = new Vector2(zoom, zoom);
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
            // A new instance per screen keeps one screen's sawHide from affecting another.
            return new MenuTransitionZoom();
        }
    }
}

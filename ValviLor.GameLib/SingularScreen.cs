using System.Linq;
using Microsoft.Xna.Framework;

namespace ValviLor.GameLib
{
    /// <summary>
    /// If you use this kind of screen, only one may be displayed at any time.
    /// The first-inited one counts.
    /// Screens that "Close" or "Leave" themselves are removed from consideration; they can't be
    /// resurruected by drawing.
    /// </summary>
    public class SingularScreen : StandardMenuScreen
    {
        /// <summary>
        /// Static, so the rule holds across every SingularScreen and subclass in the process.
        /// </summary>
        protected static SingularScreen OneAndOnly;

        public SingularScreen(Game game) : base(game)
        { }

        public override void Initialize()
        {
            base.Initialize();
            // A screen already closing or leaving never claims the slot.
            if (OneAndOnly == null && DrawAction != ScreenAction.Close && DrawAction != ScreenAction.Leave)
                OneAndOnly = this;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Any other screen closes itself on its first update while the slot is held.
            if (OneAndOnly != this && OneAndOnly != null)
                Close();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (OneAndOnly == this)
            {
                // The slot is released only by its holder while drawing its closing transition, so
                // a later screen can claim it.
                if (DrawAction == ScreenAction.Close || DrawAction == ScreenAction.Leave)
                    OneAndOnly = null;
            }
        }
    }
}

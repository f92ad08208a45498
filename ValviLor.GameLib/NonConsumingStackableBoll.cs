/*
 * Boll that lets other bolls keep input: after the base update, whenever its Focus is
 * BollFocus.Mine, it clears the InputManager's Consumer and Grab again. Controller becomes a plain
 * stored property.
 */
using Microsoft.Xna.Framework;
using ValviLor.GameLib.Managers;

namespace ValviLor.GameLib
{
    /// <summary>
    /// A boll which does not consume button presses/inputs
    /// </summary>
    abstract class NonConsumingStackableBoll : StackableBoll
    {
        public NonConsumingStackableBoll(Game game, InputManager im) : base(game, im) { }
        public NonConsumingStackableBoll(Game game) : this(game, null) { }

        public override PlayerIndex? Controller
        {
            get;
            set;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Runs after base.Update, so it undoes any Consumer or Grab set there.
            if (this.Focus == BollFocus.Mine)
            {
                im.Consumer = null;
                im.Grab = null;
            }
        }
    }
}

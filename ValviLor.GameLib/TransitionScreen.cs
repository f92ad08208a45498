/*
 * Serves as a loading screen. On its first Update it asks every StackableScreen to leave, then
 * waits until none are left in the components. After that it runs Actions in order, one call per
 * Update; an action returns true to move on or false to be called again on the next frame. Draw
 * shows a "please wait" line that fades in with cycling dots, plus a progress bar, and AllDone is
 * set once the actions run out.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValviLor.GameLib.Managers;
#endregion

namespace ValviLor.GameLib
{
    public class TransitionScreen : Screen
    {
        /// <summary>
        /// Created in Initialize and disposed in UnloadContent.
        /// </summary>
        private SpriteFont font = null;
        private SpriteBatch batch = null;
        protected string PleaseWaitMessage = null;
        protected Color PleaseWaitColor = Color.White;
        /// <summary>
        /// Setting this to null hides the progress bar and skips loading the bar textures.
        /// </summary>
        protected Color? ProgressColor = Color.BlanchedAlmond;
        protected Color ProgressBgColor = Color.TransparentBlack;
        protected Func<Game, bool>[] Actions = null;
        protected bool FirstUpdate = true;
        protected bool AllGone = false;
        protected bool AllDone = false;
        private int currAction = 0;
        private int dots = 0;
        private double startTime = 0;
        /// <summary>
        /// Added as a component in the constructor and disposed together with this screen's
        /// content.
        /// </summary>
        private StackableBoll boll = null;

        protected TransitionScreen(Game game)
            : base(game)
        {
            // Sits two steps from the bottom screen's order, so this screen updates before it and
            // draws after it.
            this.UpdateOrder=Config.UIOrdering.BottomScreenUpdateOrder - 2;
            this.DrawOrder=Config.UIOrdering.BottomScreenDrawOrder + 2;
            this.boll = new StackableBoll(game);
            game.Components.Add(this.boll);
        }

        public TransitionScreen(Game game, params Func<Game,bool>[] actions)
            : this(game)
        {
            Actions = actions;
        }

        public override void Initialize()
        {
            base.Initialize();
            this.font = Game.Content.Load<SpriteFont>(Config.UIFontName.Transition);
            this.batch = new SpriteBatch(Game.GraphicsDevice);
            if (ProgressColor != null) {
                DrawHelper.LoadTextures(Game.Content);
            }
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
            this.batch.Dispose();
            this.boll.Dispose();
        }

        public void AddActions(params Func<Game,bool>[] act)
        {
            if (Actions != null) {
                // Appends the new actions after the existing ones; for example, 2 existing and 3
                // new give 5, in that order.
                Func<Game,bool>[] a=new Func<Game,bool>[Actions.Length+act.Length];
                Array.Copy(Actions,a,Actions.Length);
                Array.Copy(act,0,a,Actions.Length,act.Length);
                Actions=a;
            } else {
                Actions = act;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (FirstUpdate) {
                // Runs only on the first Update, which also sets the start time for the fade-in.
                StackableScreen.LeaveAll(Game);
                this.startTime = gameTime.TotalGameTime.TotalSeconds;
                FirstUpdate = false;
            }

            if (!AllGone) {
                bool allgone=true;
                // Any remaining stackable screen clears the flag, so this update does nothing more
                // than wait.
                GameHelper.ForComponents<StackableScreen>(Game.Components,(StackableScreen s) => { allgone=false; });
                if (allgone) {
                    AllGone = true;
                }
                return;
            } else {
                if ((Actions != null) && (currAction < Actions.Length)) {
                    // A false result leaves currAction where it is, so the same action is called
                    // again on the next update.
                    bool b = Actions[currAction](Game);
                    if (b) {
                        currAction++;
                    }
                } else {
                    // Set when the actions run out or were never given. This screen does not
                    // remove itself; AllDone is a flag for other code to read.
                    AllDone = true;
                    return;
                }
            }
            // After each action step, memory is collected and the elapsed-time counter is reset,
            // so the time a long step takes is not treated as elapsed game time on the next frame.
            GC.Collect();
            Game.ResetElapsedTime();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Nothing is drawn while the previous screens are still leaving.
            if (!AllGone) {
                return;
            }
            Viewport vp=Game.GraphicsDevice.Viewport;
            Vector2 c=new Vector2(vp.Width,vp.Height)/2;
            Vector2 size=Vector2.Zero;
            batch.Begin();
            if (PleaseWaitMessage!=null) {
                // Alpha rises from 0 to 1 over the first second after startTime.
                float e=MathHelper.Clamp((float)(gameTime.TotalGameTime.TotalSeconds-startTime),0.0F,1.0F);
                // Measured with five dots and kept fixed, so the text's position does not shift as
                // the dot count changes.
                size=font.MeasureString(PleaseWaitMessage+".....");
                Vector2 pos=c-(size/2);
                Color col=new Color(PleaseWaitColor, e);
                string text=PleaseWaitMessage+new String('.',dots);
                if (!AllDone) {
                    // The count goes from 0 to 9 and wraps, advancing once per draw until AllDone.
                    dots=(dots+1)%10;
                }
                batch.DrawString(font,text,pos,col);
                // Moves the bar's center down below the message.
                c.Y=c.Y+(int)(1.5*font.LineSpacing+30);
            }
            if (ProgressColor != null) {
                Rectangle bar=new Rectangle((int)c.X-200,(int)c.Y-15,400,30);
                // The bar is 400 by 30 and centered, and is only drawn when there are more than
                // two actions. The fill is the share of finished actions; for example, 2 of 5
                // gives 0.4.
                if ((Actions != null) && (Actions.Length>2) && (ProgressColor!= null)) {
                    DrawHelper.DrawProgressBar(bar,(Color)ProgressColor,ProgressBgColor,((float)currAction)/(Actions.Length),batch);
                }
            }
            batch.End();
        }
    }
}

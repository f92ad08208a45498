using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;


namespace ValviLor.GameLib
{
    /* We call them Bolls instead of Components since Components are a pre-existing Xna construct and we didn't want to cause confusion. Other words we
     * considered were Squaps, Squorps, Thnongs, Snorps, Blargs, and Throgs. Bolls are completely optional : one can design games around them, or simply use any of
     * the managers on their own, and recreate the expected Bolls on their own as well. */
    public class Boll : DrawableGameComponent
    {
        //A reference to our InputManager. Simply lazily finds our service if we are initialized before the manager.
        InputManager _im;
        /// <summary>
        /// Looked up lazily because a Boll may be constructed before the InputManager is
        /// registered.
        /// </summary>
        protected InputManager im
        {
            get
            {
                if (null == _im && null != Game)
                    _im = Game.Services.GetService<InputManager>();
                return _im;
            }
            set { _im = value; }
        }



        public Boll(Game game, InputManager im)
            : base(game)
        {
            this.im = im;
        }

        public Boll(Game game)
            : this(game, null)
        {

        }

        //Initialize a Boll so that it is able to work properly.
        public override void Initialize()
        {
            if (null == im)
                im = Game.Services.GetService<InputManager>();

            base.Initialize();
        }

        //Loads our Boll's content. Likely to be invoked at least once, possibly repeatedly.
        protected override void LoadContent()
        {
            base.LoadContent();
        }

        //Unloads our Boll's content. Could be invoked at any time by XNA.
        protected override void UnloadContent()
        {
            // Unloading ends the Boll: it drops its own service entry, keyed by its runtime type,
            // and leaves the component list.
            base.UnloadContent();

            //Remove the service upon disposal.
            Game.Services.RemoveService(GetType(), this);

            //Upon finishing a Boll removes itself from the game, so that it will no longer be used.
            Game.Components.Remove(this);
        }

        //MonoGame's finalizer also disposes (and so unloads) a component, after its game may be gone. A Boll only unloads when it is disposed.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                base.Dispose(disposing);
        }

        //Standard XNA update.
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        //Standard XNA draw.
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }

    //Stackable Bolls are Bolls that get the standard behavior of being stacked on top of each other : the last drawn one is the one that is focused.
    public class StackableBoll : Boll
    {
        public bool FirstSBoll;
        protected bool guideIsInitialized;
        protected enum BollFocus
        {
            NotMe,              //This boll does not have focus (but is still in the stack).
            Disposed,           //This boll has been removed and should not do anything.
            Disconnected,       //We have lost our input focus to not being connected.
            Mine,               //This boll has focus and is mine.
        }
        protected BollFocus Focus { get; set; }

        public virtual PlayerIndex? Controller
        {
            get
            {
                return im.Grab;
            }
            set
            {
                throw new InvalidOperationException("Unable to set Controller manually for plain StackableBoll");
            }
        }


        public StackableBoll(Game game, InputManager im) : base(game, im)
        {
            Focus = BollFocus.NotMe;
        }

        public StackableBoll(Game game) : this(game,null)
        {

        }


        /// <summary>
        /// Each new StackableBoll takes an UpdateOrder one below the lowest existing one, so the
        /// newest updates first and can claim input focus before older ones.
        /// </summary>
        public override void Initialize()
        {
            //Disposed StackableBolls should stay disposed
            if (Focus == BollFocus.Disposed)
                return;

            //Move below the lowest updated StackableBoll that is not itself, if there is one.
            int uo = int.MaxValue;
            foreach (var gco in Game.Components)
            {
                if (gco is GamerServicesComponent)
                    guideIsInitialized = true;
                var sb = gco as StackableBoll;
                if (null != sb && sb != this && sb.UpdateOrder <= uo)
                    uo = sb.UpdateOrder;
            }
            // With no other StackableBoll present this one becomes the bottom of the stack and
            // alone clears the input grab.
            if (uo == int.MaxValue)
            {
                uo = UIOrdering.BaseBollUpdateOrder;
                FirstSBoll = true;
            }
            UpdateOrder = uo - 1;

            
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (Focus == BollFocus.Disposed)
                return;

            // Focus is reset every frame and regained only if every check below passes.
            Focus = BollFocus.NotMe;

            //If the game is not active we relinquish focus
            if (!Game.IsActive)
                return;

            //If the guide is active we also relinquish focus, but only if we have received a reference
            if (guideIsInitialized && Guide.IsVisible)
                return;

            //If we don't have a manager, give up.
            if (null == im)
                return;

            //If we have at least one person consuming, and it is not us, give up.
            if (null != im.Consumer && im.Consumer != this)
                return;

            //If we don't have anyone consuming, we need to relinquish focus if we can and check everyone.
            if (null == im.Consumer)
            {
                //See if anything we can use is around
                if (!im.IsConnected(null))
                {
                    //If not, give up.
                    Focus = BollFocus.Disconnected;
                    // Only the bottom boll releases the held controller, so it is cleared once per
                    // frame at most.
                    if (FirstSBoll) im.Grab = null;
                    return;
                }
                //If there is an input device around we can take it. (even an alternate controller).
            }

            //Finally, define ourselves as consumer and take input focus.
            im.Consumer = this;
            // The first boll to update with no consumer set claims input; because newer bolls
            // update first, the top of the stack wins.
            Focus = BollFocus.Mine;
            if (FirstSBoll) im.Grab = null;
        }

        protected override void UnloadContent()
        {
            //Forcefully kill self.
            base.UnloadContent();
            // Marked Disposed so a later Initialize or Update does nothing.
            Focus = BollFocus.Disposed;

            //It's gone for real.
            Game.Components.Remove(this);
        }
    }

    //A StackableScreen is a StackableBoll which has transitions on and off.
    public class StackableScreen : StackableBoll
    {
        //Declare the capabilities of a Screen (in the perspective of the ScreenManager/inherited screens) versus the capabilities (in the prespective of 'us').
        protected internal enum ScreenAction
        {
            Uninitialized,  //This is an error state. We can't use this value, but Manager.Action may be it.
            Draw,           //We are focused and ready to draw.
            Hide,           //We are not in focus, but remain in the manager list (that is, we'll still receive updates).
            Leave,          //We are no longer wanted, but want to wind down properly. (Manager.Action = Draw or Hide, Us.Action = Leave)
            LeaveAll,       //Manager wishes to leave all of any kind of screen. (Manager.Action = LeaveAll, our state is set to Leave).
            Close,          //We have been officially removed from the manager. The screen should unload itself when this is reached from another state.
        }

        //Manager told me how important I am. We are always told what to do by managers.  Both can read this variable.
        protected internal ScreenAction DrawAction { get; protected set; }
        /// <summary>
        /// Static and shared by all screens: each screen's Update sets it for the next screen to
        /// update, i.e. the one beneath.
        /// </summary>
        protected static ScreenAction NextAction { get; set; }

        //Event to invoke upon screen death.
        public event Action OnLeave;
        public event Action OnClose;

        //IScreen variables. Note: case does not match my usual coding convention.
        protected internal float TransitionOnTime { get; protected set; }           //Time to get on-screen
        protected internal float TransitionOffTime { get; protected set; }          //Time to get off-screen
        protected internal float TransitionMinimum { get; protected set; }          //Stop at. Run value upon (non-Close) death through Transition. Use carefully.
        protected internal bool IsPopup { get; protected set; }                     //When game loses focus, doesn't die.
        protected internal float TransitionPosition { get; protected set; }         //0 to 1 position on-screen.

        protected double UpdateSeconds;

        //True if this is the first (bottom-most) screen.
        protected bool FirstScreen;

        public StackableScreen(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            //Disposed StackableScreens should stay disposed
            if (Focus == BollFocus.Disposed)
                return;

            //Find the draw order of the last drawn Screen, one greater than that is us.
            int dro = int.MinValue;            
            // Each new screen draws one above the highest existing screen; the bottom one starts
            // at BaseScreenDrawOrder + 1.
            Game.Components.ForComponents<StackableScreen>(s =>
                {
                    if (s != this && dro <= s.DrawOrder)
                        dro = s.DrawOrder;
                }
            );
            if (dro == int.MinValue)
            {
                FirstScreen = true;
                dro = UIOrdering.BaseScreenDrawOrder;
            }
            DrawOrder = dro + 1;


            //Call base screen (this may change DrawOrder)
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();

            //Upon finishing a Screen removes itself from the game, so that it will no longer be used.
            Game.Components.Remove(this);
        }

        public override void Update(GameTime gameTime)
        {
            // Visible stays set while the screen is shown or still fading out of Hide.
            if (DrawAction != ScreenAction.Hide || 0<TransitionPosition)
                Visible = true;

            //Find our action, and disable focus.
            var DrawAction_old = DrawAction;
            if (Focus == BollFocus.Mine)
                Focus = BollFocus.NotMe;

            //Close screens are really dead and the ScreenManager understands.
            if (DrawAction == ScreenAction.Close)
            {
                if (null != OnClose)
                    OnClose();
                // Close fires OnClose, then unloads and disposes the screen in the same frame.
                UnloadContent();
                Dispose();
                return;
            }

            //Leaving screens are able to die
            if (DrawAction == ScreenAction.Leave && 0f == TransitionPosition)
            {
                if (null != OnLeave)
                {
                    // OnLeave is cleared after firing so it runs only once, whichever branch
                    // reaches it first.
                    OnLeave();
                    OnLeave = null;
                }
                DrawAction = ScreenAction.Close;
                return;
            }

            //Remember that these are if-else structures. Do not just run through regardless. :)
            //Leaving short-circuited, because we don't update transition yet, just APPROACH hiding - TransitionMinimum. It is not drawn.
            if (DrawAction == ScreenAction.Leave && TransitionPosition < TransitionMinimum)
            {
                TransitionPosition = 0f;
                return;
            }

            //Leave all screens is redirected to Leave. Note that we depend upon us being set to FirstScreen (so screens above us don't refuse to update).
            if (DrawAction == ScreenAction.LeaveAll)
            {
                // Turned into Leave and returns, so the fade starts next frame.
                DrawAction = ScreenAction.Leave;
                return;
            }

            //Leave approaches the hiding value, and when it finishes has been called death is as good as sealed.
            if (DrawAction == ScreenAction.Leave && 0f < TransitionPosition)
            {
                if (null != OnLeave)
                {
                    OnLeave();
                    OnLeave = null;
                }
                if (TransitionOffTime == 0f)
                {
                    DrawAction = ScreenAction.Close;
                    return;
                }

                // Position falls by elapsed/offTime; e.g. offTime 0.5s at 1/60s per frame moves
                // about 0.033 per frame, reaching 0 in 30 frames.
                TransitionPosition -= (float)gameTime.ElapsedGameTime.TotalSeconds / TransitionOffTime;


                //Other than to join Leave earlier, Close has no use for Minimum.
                if (TransitionPosition < TransitionMinimum)
                {
                    TransitionPosition = 0f;
                }
                return;
            }

            //Drop-through "if else structure complete". Standard update. Enable focus if possible.
            base.Update(gameTime);
            // The focused screen draws; every other screen gets whatever the screen above it
            // passed down in NextAction.
            DrawAction = Focus == BollFocus.Mine ? ScreenAction.Draw : NextAction;

            //MainScreen himself knows to draw if we're in the last position.
            NextAction = FirstScreen || (DrawAction == ScreenAction.Draw && IsPopup) ? ScreenAction.Draw : ScreenAction.Hide;


            //Draw approaches the on value unless we have a minimum
            if (DrawAction == ScreenAction.Draw && TransitionPosition < 1.0f)
            {
                //Push to Draw instantly in certain limit situations.
                if (TransitionOnTime == 0f)
                {
                    TransitionPosition = 1f;
                }
                //Quickly jump to minimum to avoid waiting if you are the top-most.
                else if (TransitionPosition<TransitionMinimum)
                {
                    TransitionPosition = TransitionMinimum;
                }
                //Transition on, but we do not do so if we were not drawn. This prevents playing transition animation quickly for every screen below.
                else if (DrawAction_old == ScreenAction.Draw)
                {
                    TransitionPosition += (float)gameTime.ElapsedGameTime.TotalSeconds / TransitionOnTime;
                }

                //Don't go over 1. Do not have a minimum, because that would be what Leave is for.
                if (1.0f < TransitionPosition)
                {
                    TransitionPosition = 1.0f;
                }
            }
            //Hide approaches the off value
            else if (DrawAction == ScreenAction.Hide && 0f < TransitionPosition)
            {
                if (TransitionOffTime == 0f)
                {
                    TransitionPosition = 0f;
                }
                else
                {
                    TransitionPosition -= (float)gameTime.ElapsedGameTime.TotalSeconds / TransitionOffTime;
                }

                //Clamp to minimum, Leave value
                if (TransitionPosition < TransitionMinimum)
                {
                    // Falling below the minimum snaps to 0, the same cut used when leaving.
                    TransitionPosition = 0f;
                }
            }
        }

        //Standard Draw.
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        //Leave (unless we are being closed), this screen will be removed from the ScreenManager.
        public virtual void Leave()
        {
            // Leave is ignored once leaving or closed, so repeated calls don't restart anything.
            if (DrawAction != ScreenAction.Leave && DrawAction != ScreenAction.Close)
                DrawAction = ScreenAction.Leave;
        }

        //Instantly close this screen without transition.
        public virtual void Close()
        {
            DrawAction = ScreenAction.Close;
        }

        //Leave all screens. This is a static function because it affects all screens, and does not deal with a concrete screen.
        public static void LeaveAll(Game game)
        {
            // Each screen fades out on its own timer; none close instantly.
            game.Components.ForComponents<StackableScreen>(s => { s.Leave(); });
        }

        //Walks the stack of screens.
        public void DebugScreenStack()
        {
            Game.Components.ForComponents<StackableScreen>(s => { });
        }
    }
}

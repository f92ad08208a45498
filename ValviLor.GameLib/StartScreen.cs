#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using ValviLor.GameLib.Config;
using ValviLor.GameLib.Managers;
#endregion

namespace ValviLor.GameLib
{
    /// <summary>
    /// Start screen that waits for a key or button press and plays a sound effect.
    /// </summary>
    public class StartScreen : Screen
    {
        /// <summary>
        /// Set the sound effect to be played once the screen
        /// has been shown for BeforeSong seconds.
        /// </summary>
        protected string StartSoundName { get; set; }

        /// <summary>
        /// Set the minimum duration for the start screen
        /// before the start button is active and something
        /// can happen.  Defaults to 3 seconds.
        /// </summary>
        protected double MinDuration { get; set; }

        /// <summary>
        /// The amount of time to wait before playing
        /// the start sound for the first time.
        /// Defaults to 2 seconds.
        /// </summary>
        protected double BeforeSong { get; set; }

        /// <summary>
        /// Specify how long to wait after the start sound
        /// has played before this screen is done.
        /// Defaults to 3 seconds.
        /// </summary>
        protected double AfterSong { get; set; }

        protected AudioManager am;
        protected ContentManager cm;
        protected InputManager im;
        protected SoundEffect ss;
        protected double ssDuration;
        protected double firstUpdate;
        protected bool playing;
        protected bool DoneDisconnected;
        protected bool AllDone;
        protected bool Disconnected;

        protected int drawOrder = UIOrdering.BottomScreenDrawOrder;
        protected int updateOrder = UIOrdering.BottomScreenUpdateOrder;
        protected Buttons[] ContinueButtons = { Buttons.A, Buttons.B, Buttons.Start, Buttons.Back };

        /// <summary>
        /// Constructor.
        /// </summary>
        public StartScreen(Game game)
            : base(game)
        {
            MinDuration = 3;
            BeforeSong = 2;
            AfterSong = 3;

            // place the start screen at the bottom of the draw and update order.
            this.DrawOrder = drawOrder;
            this.UpdateOrder = updateOrder;
        }

        public override void Initialize()
        {
            am = GameHelper.GetService<AudioManager>(Game.Services);
            im = GameHelper.GetService<InputManager>(Game.Services);

            cm = new ContentManager(Game.Services);
            cm.RootDirectory = "Content";
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            if (StartSoundName != null)
            {
                ss = cm.Load<SoundEffect>(StartSoundName);
            }
            if (ss != null)
            {
                ssDuration = ss.Duration.TotalSeconds;
            }
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();

            if (ss != null)
            {
                ss.Dispose();
            }
            if (cm != null)
            {
                cm.Dispose();
            }
        }

        /// <summary>
        /// Update the state of this screen. 
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // initialize the time upon the first update
            if (firstUpdate == 0)
            {
                // TotalGameTime is almost never exactly zero after the first frame, so this
                // captures the start time once; elapsed is then measured from the first Update,
                // not from game start.
                firstUpdate = gameTime.TotalGameTime.TotalSeconds;
            }
            double elapsed = gameTime.TotalGameTime.TotalSeconds - firstUpdate;

            // Input is ignored until MinDuration seconds have passed and while the Guide overlay
            // is up, so a press that opened or closed the Guide does not also dismiss this screen.
            if (im != null && (MinDuration < elapsed) && !Guide.IsVisible)
            {
                // With no connected controller, neither keys nor buttons can end the screen; only
                // the timeout below can set AllDone.
                Disconnected = !im.IsConnected(null);
                if (!Disconnected)
                {
                    if ((im.IsNewKeyPress(Keys.Enter)) || (im.IsNewKeyPress(Keys.Space)))
                    {
                        AllDone = true;
                    }
                    PlayerIndex playerIndex;

                    foreach (Buttons button in ContinueButtons)
                    {
                        // A null player index accepts a press from any controller, and any press
                        // of A, B, Start or Back ends the screen.
                        if (im.IsNewButtonPress(button, null, out playerIndex))
                        {
                            AllDone = true;
                        }
                    }
                }
            }

            // The screen ends on its own after the jingle's rounded length plus both waits; with
            // defaults and a 2 second sound that is 2 + 2 + 3 = 7 seconds, whether or not a key
            // was pressed.
            if (ssDuration + BeforeSong + AfterSong < elapsed)
            {
                AllDone = true;
            }

            // The playing flag makes the jingle play at most once; with no StartSoundName, ss
            // stays null and nothing plays, but the timeout still runs using ssDuration 0.
            if ((BeforeSong < elapsed) && !playing && (ss != null) && (am != null))
            {
                playing = true;
                am.PlayFX(ss, 1f, 0f);
            }

        }
    }
}

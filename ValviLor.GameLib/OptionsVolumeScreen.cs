/*
 * Shows up to three volume sliders (sound effects, dialog, background music) and writes every
 * change straight into the shared StandardGameOptions service, so new levels take effect while the
 * user is still on the screen. LoadContent checks the Adjust flags, snapshots the current volumes,
 * loads icons and optional test sounds, and lays out one row per enabled slider. Each Update
 * copies the screen's fade to the sliders and then runs HandleInputs: Left/Right change the
 * selected slider, Up/Down move the selection, Accept leaves and Cancel restores the snapshot. The
 * Adjust flags must be set before LoadContent, because validation and layout read them there.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviLor.GameLib.Config;
using ValviLor.GameLib.Managers;
#endregion

namespace ValviLor.GameLib
{
    /// <summary>
    /// OptionsVolumeScreen lets the user adjust the sound effect,
    /// dialog and background music volumes with sliders.
    /// </summary>
    public class OptionsVolumeScreen : MenuScreen
    {
        /// <summary>
        /// Shared options object from the game services; volume edits go into it at once rather
        /// than being buffered.
        /// </summary>
        private StandardGameOptions sgo;
        private SoundEffect TestFX;
        private SoundEffect TestDL;
        private Slider SliderFX;
        private Slider SliderDL;
        private Slider SliderBM;
        /// <summary>
        /// Vertical pixel positions of each row and of the accept/cancel hints, computed once in
        /// LoadContent and reused by Draw.
        /// </summary>
        private int TopFX;
        private int TopDL;
        private int TopBM;
        private int Bottom;
        private Rectangle tsa;
        private AudioManager am;
        /// <summary>
        /// Selected row: 0 is FX, 1 is DL, 2 is BM, and -1 means no selection yet, so HandleInputs
        /// picks the first enabled row.
        /// </summary>
        private int which;
        /// <summary>
        /// Volumes as they were when content loaded; Cancel writes these back into the options.
        /// </summary>
        private float SaveFX;
        private float SaveDL;
        private float SaveBM;
        private Texture2D AcceptIcon;
        private Texture2D CancelIcon;

        /// <summary>
        /// Specify sound effect to play to check FX volume level.
        /// Defaults to no play test.
        /// </summary>
        public string TestFXName { get; set; }

        /// <summary>
        /// Specify sound effect to play to check dialog volume level.
        /// Defaults to no play test.
        /// </summary>
        public string TestDLName { get; set; }

        /// <summary>
        /// Indicate whether user can change sound FX volume.
        /// If AdjustFX, AdjustDL, and AdjustBM false exception is thrown.
        /// </summary>
        public bool AdjustFX { get; set; }

        /// <summary>
        /// Indicate whether user can change dialog sound volume.
        /// If AdjustFX, AdjustDL, and AdjustBM false exception is thrown.
        /// </summary>
        public bool AdjustDL { get; set; }

        /// <summary>
        /// Indicate whether user can change background music volume.
        /// If AdjustFX, AdjustDL, and AdjustBM false exception is thrown.
        /// </summary>
        public bool AdjustBM { get; set; }

        /// <summary>
        /// Indicate whether user did accept settings upon Leave.
        /// </summary>
        public bool Accepted { get; set; }

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsVolumeScreen(Game game)
            : base(game)
        {
            // Default layout offers FX and music but not dialog.
            Title = GameLibText.OptionsVolumeTitle;
            AdjustFX = true;
            AdjustDL = false;
            AdjustBM = true;

            // Sliders are separate game components that update and draw themselves; they start
            // hidden and disabled, and LoadContent turns on only those whose Adjust flag is set.
            SliderFX = new Slider(Game, batch) { Enabled = false, Visible = false };
            SliderDL = new Slider(Game, batch) { Enabled = false, Visible = false };
            SliderBM = new Slider(Game, batch) { Enabled = false, Visible = false };
            Game.Components.Add(SliderFX);
            Game.Components.Add(SliderDL);
            Game.Components.Add(SliderBM);

            // Do not allow user to move away only to later discover that the 
            // screen selection moves
            SelectionThrobs = false;
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // The check runs here rather than in the constructor, so flags set in an object
            // initializer after construction are the ones tested.
            if ((!AdjustFX) && (!AdjustDL) && (!AdjustBM))
            {
                throw new ArgumentException("At least one adjustment must be set on OptionsVolumeScreen");
            }

            // Get settings:

            sgo = GameHelper.GetService<StandardGameOptions>(Game.Services);

            // Determine how to save options if user does not leave via accept.
            SaveFX = sgo.FXVolume;
            SaveDL = sgo.DLVolume;
            SaveBM = sgo.BMVolume;

            // Load the images drawn to explain what button does what action.

            AcceptIcon = Game.Content.Load<Texture2D>("ControllerImages/xboxControllerButtonA");
            CancelIcon = Game.Content.Load<Texture2D>("ControllerImages/xboxControllerButtonB");

            // Load the sound effects the play when user moves volumne 
            // sliders, if strings are specified for them.

            if (TestFXName != null)
            {
                // A null name leaves TestFX null, and every play call below checks for that and
                // skips the test sound.
                TestFX = Game.Content.Load<SoundEffect>(TestFXName);
            }
            if (TestDLName != null)
            {
                TestDL = Game.Content.Load<SoundEffect>(TestDLName);
            }

            // Pickup the audio manager and title safe area and use them
            // to place the sliders.

            am = GameHelper.GetService<AudioManager>(Game.Services);
            tsa = DrawHelper.GetTitleSafeArea(Game.GraphicsDevice);

            // More space between lines when on small screen!
            float sf = DrawHelper.SmallScreen(Game.GraphicsDevice) ? 1.7f : 2.0f;

            // Rows shift down only past enabled rows above them. Example: tsa.Top 40, title
            // spacing 30, entry spacing 20, sf 2.0 gives TopFX 100 and topblock 40; with FX and BM
            // on, TopDL and TopBM are 140 and Bottom is 140 + 80 = 220. The unused DL position is
            // never drawn.
            TopFX = TopDL = TopBM = tsa.Top + (int)(titleFont.LineSpacing * sf);
            int topblock = (int)(entryFont.LineSpacing * sf);
            if (AdjustFX)
            {
                TopDL = TopDL + topblock;
                TopBM = TopBM + topblock;
            }
            if (AdjustDL)
            {
                TopBM = TopBM + topblock;
            }
            Bottom = TopBM + (int)(topblock * sf);


            if (AdjustFX)
            {
                // Drawing one step after the screen puts the slider over the screen's own drawing.
                SliderFX.DrawOrder = this.DrawOrder + 1;
                // Slider starts 10 pixels right of centre; Draw ends each label 10 pixels left of
                // centre, so label and slider sit on either side of the middle.
                SliderFX.SliderArea = new Rectangle(
                    tsa.Center.X + 10,
                    TopFX,
                    200,
                    entryFont.LineSpacing);
                // Volume is a 0..1 fraction scaled to slider units and truncated; for example 0.75
                // with 20 units gives setting 15.
                SliderFX.SliderSetting = (int)(SaveFX * SliderFX.SliderUnits);
                SliderFX.Enabled = true;
                SliderFX.Visible = true;
            }
            if (AdjustDL)
            {
                SliderDL.DrawOrder = this.DrawOrder + 1;
                SliderDL.SliderArea = new Rectangle(
                    tsa.Center.X + 10,
                    TopDL,
                    200,
                    entryFont.LineSpacing);
                SliderDL.SliderSetting = (int)(SaveDL * SliderDL.SliderUnits);
                SliderDL.Enabled = true;
                SliderDL.Visible = true;
            }
            if (AdjustBM)
            {
                SliderBM.DrawOrder = this.DrawOrder + 1;
                SliderBM.SliderArea = new Rectangle(
                    tsa.Center.X + 10,
                    TopBM,
                    200,
                    entryFont.LineSpacing);
                SliderBM.SliderSetting = (int)(SaveBM * SliderBM.SliderUnits);
                SliderBM.Enabled = true;
                SliderBM.Visible = true;
            }

            // Clearing the selection makes the first focused update choose the first enabled row.
            which = -1;
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
            SliderBM.Dispose();
            SliderDL.Dispose();
            SliderFX.Dispose();
        }
        #endregion

        #region Update and Draw


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The sliders are not children of this screen, so they fade in and out only because
            // this copies the transition value each frame.
            SliderFX.TransitionPosition = this.TransitionPosition;
            SliderDL.TransitionPosition = this.TransitionPosition;
            SliderBM.TransitionPosition = this.TransitionPosition;

            HandleInputs(gameTime);
        }

        private void HandleInputs(GameTime gameTime)
        {
            // Losing focus clears the selection, so focus that returns starts again on the first
            // enabled row.
            if (Focus != StackableBoll.BollFocus.Mine)
            {
                which = -1;
                return;

            }

            // Priority is FX, then DL, then BM, matching the top-to-bottom layout.
            if (which < 0)
            {
                if (AdjustFX)
                {
                    which = 0;
                }
                else if (AdjustDL)
                {
                    which = 1;
                }
                else if (AdjustBM)
                {
                    which = 2;
                }
            }

            // Left and right change volume of FX, DL or BM depending on
            // which volume is currently selected.  Play the test sound
            // and adjust only the selected volume.
            if (Input == UIInput.Left)
            {
                if (am != null)
                {
                    // Stops the previous test sound before the new one plays, so quick repeated
                    // presses do not layer sounds.
                    am.StopSounds();
                }
                if (Sounds != null)
                {
                    Sounds.PlayLeft();
                }
                if (which == 0)
                {
                    --SliderFX.SliderSetting;
                    // The stored volume is recomputed from whatever setting the slider holds after
                    // the change; for example 14 of 20 units stores 0.7.
                    sgo.FXVolume = (float)SliderFX.SliderSetting / (float)SliderFX.SliderUnits;
                    if (TestFX != null && am != null)
                    {
                        am.PlayFX(TestFX);
                    }
                }
                if (which == 1)
                {
                    --SliderDL.SliderSetting;
                    sgo.DLVolume = (float)SliderDL.SliderSetting / (float)SliderDL.SliderUnits;
                    if (TestDL != null && am != null)
                    {
                        am.PlayDL(TestDL);
                    }
                }
                // Music has no test sound; only the stored volume changes.
                if (which == 2)
                {
                    --SliderBM.SliderSetting;
                    sgo.BMVolume = (float)SliderBM.SliderSetting / (float)SliderBM.SliderUnits;
                }
            }
            if (Input == UIInput.Right)
            {
                if (am != null)
                {
                    am.StopSounds();
                }
                if (Sounds != null)
                {
                    Sounds.PlayRight();
                }
                if (which == 0)
                {
                    ++SliderFX.SliderSetting;
                    sgo.FXVolume = (float)SliderFX.SliderSetting / (float)SliderFX.SliderUnits;
                    if (TestFX != null && am != null)
                    {
                        am.PlayFX(TestFX);
                    }
                }
                if (which == 1)
                {
                    ++SliderDL.SliderSetting;
                    sgo.DLVolume = (float)SliderDL.SliderSetting / (float)SliderDL.SliderUnits;
                    if (TestDL != null && am != null)
                    {
                        am.PlayDL(TestDL);
                    }
                }
                if (which == 2)
                {
                    ++SliderBM.SliderSetting;
                    sgo.BMVolume = (float)SliderBM.SliderSetting / (float)SliderBM.SliderUnits;
                }
            }

            // Up and down change the selection.
            if (Input == UIInput.Up)
            {
                if (Sounds != null)
                {
                    Sounds.PlayUp();
                }
                bool okayswitch = false;
                // Steps upward and wraps from 0 to 2 until an enabled row is found. Example: FX
                // and BM on, which 0, Up gives -1, wraps to 2, and BM is accepted. The loop ends
                // because LoadContent required at least one flag to be true.
                do
                {
                    --which;
                    if (which < 0)
                    {
                        which = 2;
                    }
                    okayswitch = (which == 0 && AdjustFX) || (which == 1 && AdjustDL) || (which == 2 && AdjustBM);
                } while (!okayswitch);
            }
            if (Input == UIInput.Down)
            {
                if (Sounds != null)
                {
                    Sounds.PlayDown();
                }
                bool okayswitch = false;
                // Mirror of the Up loop: 2 wraps to 0, skipping disabled rows.
                do
                {
                    ++which;
                    if (which > 2)
                    {
                        which = 0;
                    }
                    okayswitch = (which == 0 && AdjustFX) || (which == 1 && AdjustDL) || (which == 2 && AdjustBM);
                } while (!okayswitch);
            }

            // Provide opportunity to leave with OnAccept. 
            if (Input == UIInput.Accept)
            {
                if (am != null)
                {
                    am.StopSounds();
                }
                if (Sounds != null)
                {
                    Sounds.PlayAccept();
                }
                // The accepted volumes are already in the options object, so accepting only
                // records the outcome, reports the selected row through OnAction when a controller
                // is known, and leaves.
                Accepted = true;
                if (Controller.HasValue)
                {
                    OnAction(which, Controller.Value, Input);
                }
                Leave();
            }

            // Provide opportunity to leave with OnCancel.  Reset any settings that 
            // have already been changed since leaving this screen will be cancelled.
            if (Input == UIInput.Cancel)
            {
                if (am != null)
                {
                    am.StopSounds();
                }
                if (Sounds != null)
                {
                    Sounds.PlayCancel();
                }
                // Restores the snapshot taken in LoadContent, undoing every Left/Right change made
                // on this screen. The sliders themselves keep their moved positions.
                sgo.BMVolume = SaveBM;
                sgo.DLVolume = SaveDL;
                sgo.FXVolume = SaveFX;
                Accepted = false;
                // OnCancel runs only when a controller index is known; the volumes are restored
                // either way.
                if (Controller.HasValue)
                {
                    OnCancel(Controller.Value);
                }
            }
        }

        /// <summary>
        /// Draw the volume labels and the accept and cancel hints.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // The selected label's colour pulses between the primary and secondary UI colours over
            // time.
            Color selectionColor = Color.Lerp(UIColor.Primary, UIColor.Secondary, DrawHelper.Pulsate(gameTime));

            Vector2 vsize;
            Vector2 origin;
            Vector2 location;

            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM);

            if (AdjustFX)
            {
                vsize = entryFont.MeasureString(GameLibText.OptionsVolumeFX);
                // With the draw position at the centre, an origin of text width plus 10
                // right-aligns the label to end 10 pixels left of centre. A 120-pixel label spans
                // centre−130 to centre−10.
                origin = new Vector2(vsize.X + 10, 0.0f);
                // TransitionPosition is used as alpha, so labels fade with the screen.
                batch.DrawString(entryFont, GameLibText.OptionsVolumeFX, new Vector2((float)tsa.Center.X, (float)TopFX),
                    new Color((which == 0) ? selectionColor : UIColor.Unselected, TransitionPosition), 0.0f,
                    origin, 1.0f, SpriteEffects.None, 0.0f);
            }

            if (AdjustDL)
            {
                vsize = entryFont.MeasureString(GameLibText.OptionsVolumeDL);
                origin = new Vector2(vsize.X + 10, 0.0f);
                batch.DrawString(entryFont, GameLibText.OptionsVolumeDL, new Vector2((float)tsa.Center.X, (float)TopDL),
                    new Color((which == 1) ? selectionColor : UIColor.Unselected, TransitionPosition), 0.0f,
                    origin, 1.0f, SpriteEffects.None, 0.0f);
            }

            if (AdjustBM)
            {
                vsize = entryFont.MeasureString(GameLibText.OptionsVolumeBM);
                origin = new Vector2(vsize.X + 10, 0.0f);
                batch.DrawString(entryFont, GameLibText.OptionsVolumeBM, new Vector2((float)tsa.Center.X, (float)TopBM),
                    new Color((which == 2) ? selectionColor : UIColor.Unselected, TransitionPosition), 0.0f,
                    origin, 1.0f, SpriteEffects.None, 0.0f);
            }

            // The accept text's height also sizes both icons: each is 0.75 of that height, placed
            // 1.08 heights left of the text and 0.10 heights down. A height of 20 gives a 15-pixel
            // icon about 21 pixels left and 2 pixels down.
            vsize = entryFont.MeasureString(GameLibText.OptionsVolumeAccept);
            location = new Vector2(
                (float)(tsa.Center.X - 35), (float)Bottom
                );
            batch.DrawString(entryFont, GameLibText.OptionsVolumeAccept, location,
                new Color(UIColor.Unselected, TransitionPosition));
            batch.Draw(AcceptIcon,
                new Rectangle(
                    (int)(location.X - vsize.Y * 1.08f),
                    (int)(location.Y + 0.10f * vsize.Y),
                    (int)(vsize.Y * 0.75f),
                    (int)(vsize.Y * 0.75f)
                ),
                new Color(Color.White, TransitionPosition)
            );
            // The cancel hint goes 1.1 line spacings below the accept hint, truncated to whole
            // pixels.
            location.Y = location.Y + (int)(entryFont.LineSpacing * 1.1f);
            batch.DrawString(entryFont, GameLibText.OptionsVolumeCancel, location,
                new Color(UIColor.Unselected, TransitionPosition));
            batch.Draw(CancelIcon,
                new Rectangle(
                    (int)(location.X - vsize.Y * 1.08f),
                    (int)(location.Y + 0.10f * vsize.Y),
                    (int)(vsize.Y * 0.75f),
                    (int)(vsize.Y * 0.75f)
                ),
                new Color(Color.White, TransitionPosition)
            );

            batch.End();
        }

        #endregion
    }
}

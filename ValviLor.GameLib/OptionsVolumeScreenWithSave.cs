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
    /// OptionsVolumeScreenWithSave displays the OptionsVolumeScreen, and then
    /// gives the user the opportunity to save their settings.  At present
    /// there is no way for the game logic to determine whether the user
    /// of these settings accepted or cancelled out of the OptionsVolumeScreen.
    /// </summary>
    public class OptionsVolumeScreenWithSave<OptionType> : StandardMenuScreen
        where OptionType : StandardGameOptions, new()
    {
        /// <summary>
        /// Runs the volume screen, then offers to save the options to storage. Each stage takes one
        /// focused update.
        /// </summary>
        OptionsVolumeScreen volopt;
        int stage;

        #region Initialization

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
        /// Constructor.
        /// </summary>
        public OptionsVolumeScreenWithSave(Game game)
            : base(game)
        {
            stage = 0;
        }

        private GuideManager gm;

        public override void Initialize()
        {
            base.Initialize();
            gm = GameHelper.GetService<GuideManager>(Game.Services);
        }

        public void MaybeLoad(Game Game)
        {
            GuideManager gm = GameHelper.GetService<GuideManager>(Game.Services);
            if (gm != null)
            {
                if (gm.GetStorageDevice(null) != null)
                {
                    // Loads saved options only when a storage device is already chosen, so the
                    // volume screen starts from saved values.
                    StandardGameOptions.LoadXml<OptionType>(Game, null);
                }
            }
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (Focus != StackableBoll.BollFocus.Mine)
            {
                return;
            }

            if (stage == 0)
            {
                // Settings are copied when the child screen is built, so changes to these
                // properties after stage 0 have no effect.
                volopt = new OptionsVolumeScreen(Game)
                {
                    AdjustBM = AdjustBM,
                    AdjustDL = AdjustDL,
                    AdjustFX = AdjustFX,
                    TestFXName = TestFXName,
                    TestDLName = TestDLName
                };

                stage = 1;
            }
            else if (stage == 1)
            {
                MaybeLoad(Game);
                stage = 2;
            }
            else if (stage == 2)
            {
                // Adding the volume screen takes focus away; stage 3 runs only after it has left
                // and focus returns.
                Game.Components.Add(volopt);

                stage = 3;
            }
            else if (stage == 3)
            {
                // The volume screen is disposed here, so a new one is built on each visit through
                // stage 0.
                volopt.Dispose();
                // The storage prompt runs every time, whether the user accepted or cancelled the
                // volume screen.
                Game.Components.Add(new GuideManager.StorageScreen(Game,
                    null, GameLibText.PromptHighScoreStorage));
                stage = 4;
            }
            else if (stage == 4)
            {
                // This local hides the volopt field; it is the options service instance that gets
                // saved.
                OptionType volopt = GameHelper.GetService<OptionType>(Game.Services);
                if (volopt != null)
                {
                    if (gm != null)
                    {
                        if (gm.GetStorageDevice(null) != null)
                        {
                            // Saves only if a storage device was picked in the prompt; otherwise
                            // the settings last for this session only.
                            volopt.SaveXml(null);
                        }
                    }
                }
                stage = 5;
            }
            else if (stage == 5)
            {
                Leave();
            }
        }
        #endregion
    }
}

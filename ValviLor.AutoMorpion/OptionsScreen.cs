/*
 * An options menu with entries for volume, storage choice and leaving, plus SaveAfterChange, a
 * popup that writes data after storage is chosen again. DoStorage, outside trial mode, takes the
 * current high scores, clears the chosen storage devices, then adds SaveAfterChange followed by
 * the GuideManager's StorageScreen. SaveAfterChange does nothing until its Focus is
 * BollFocus.Mine; after that, if a device is available, it writes the kept scores and the options,
 * and closes itself whether or not it saved. MaybeLoad is a static helper that loads the stored
 * options only when the GuideManager exists and a storage device is already chosen.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using ValviLor.GameLib;
using ValviLor.GameLib.Config;
using ValviLor.GameLib.Managers;

namespace ValviLor.AutoMorpion
{
    internal class OptionsScreen : StandardMenuScreen
    {
        /// <summary>
        /// Set in Initialize and used by DoStorage.
        /// </summary>
        private GuideManager gm;

        public OptionsScreen(Game game) : base(game)
        {
            Title = GameLibText.OptionsTitle;

            AddEntry(GameLibText.OptionsEntryVolume, "", "", new EventHandler<PlayerIndexEventArgs>(DoVolume));
            AddEntry(GameLibText.OptionsEntryStorage, "", "", new EventHandler<PlayerIndexEventArgs>(DoStorage));
            AddEntry(GameLibText.OptionsEntryFinished, "", "", new EventHandler<PlayerIndexEventArgs>(DoFinished));
        }

        public override void Initialize()
        {
            base.Initialize();
            gm = GameHelper.GetService<GuideManager>(Game.Services);
        }

        /// <summary>
        /// Returns without loading when the service is missing or no device is chosen yet.
        /// </summary>
        public static void MaybeLoad(Game Game)
        {
            GuideManager gm = GameHelper.GetService<GuideManager>(Game.Services);
            if (gm == null)
                return;
            if (gm.GetStorageDevice(null) == null)
                return;
            StandardGameOptions.LoadXml<StandardGameOptions>(Game, null);
        }

        public void DoVolume(object sender, PlayerIndexEventArgs e)
        {
            // All three volume kinds can be changed, each with a sound to test it.
            e.Game.Components.Add(new OptionsVolumeScreenWithSave<StandardGameOptions>(Game)
            {
                AdjustBM = true,
                AdjustDL = true,
                AdjustFX = true,
                TestFXName = "Sounds/InitialBoard",
                TestDLName = "Sounds/ThisIsDialog"
            });
        }

        public void DoStorage(object sender, PlayerIndexEventArgs e)
        {
            // Trial mode offers no storage choice, only a message that times out after 3 seconds.
            if (Guide.IsTrialMode)
            {
                Game.Components.Add(new MessageScreen(Game)
                {
                    Message = GameLibText.StorageNoTrial,
                    Timeout = 3,
                });
                return;
            }

            HighScore hs = GameHelper.GetService<HighScore>(Game.Services);
            // The list is taken before the devices are cleared, so SaveAfterChange can write it to
            // the newly chosen device.
            List<HighScore.Entry> scores = hs.Scores;

            // Watch out, if storage is busy doing something bad
            // might happen, like the game crashing ...

            StandardGameOptions sgo = GameHelper.GetService<StandardGameOptions>(Game.Services);
            // SaveAfterChange goes in before the StorageScreen, so it sits underneath the storage
            // prompt.
            gm.ClearStorageDeviceAll();
            e.Game.Components.Add(new SaveAfterChange(Game, sgo, scores));
            e.Game.Components.Add(new GuideManager.StorageScreen(e.Game, null, GameLibText.PromptHighScoreStorage));
        }

        public void DoFinished(object sender, PlayerIndexEventArgs e)
        {
            Leave();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }

    /// <summary>
    /// Not a menu, just a quick method to run after the
    /// storage volumes are selected; make sure the saves
    /// have been done, and invoke Close()
    /// </summary>
    internal class SaveAfterChange : MenuScreen
    {
        private StandardGameOptions sgo;
        private List<HighScore.Entry>  scores;

        public SaveAfterChange(Game game, StandardGameOptions sgo, List<HighScore.Entry> scores)
            : base(game)
        {
            this.sgo = sgo;
            this.scores = scores;
            // Marked as a popup because it draws no menu of its own.
            IsPopup = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Skips each frame until it holds focus.
            if (Focus != BollFocus.Mine)
                return;
            GuideManager gm = GameHelper.GetService<GuideManager>(Game.Services);
            if (gm != null)
            {
                if (gm.GetStorageDevice(null) != null)
                {
                    HighScore hs = GameHelper.GetService<HighScore>(Game.Services);
                    if (hs != null)
                    {
                        // The kept list replaces the current scores before they are saved.
                        hs.Scores = scores;
                        hs.Save();
                    }

                    if (sgo != null)
                    {
                        // The options object gets the Game before SaveXml is called.
                        sgo.Game = Game;
                        sgo.SaveXml(null);
                    }
                }
            }
            // Closes after its first focused update, whether or not a device was found.
            Close();
        }
    }
}

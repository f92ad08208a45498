/*
 * Shows the saved high scores as a scrolling list of plain entries, loaded only after the screen
 * has held focus for a few updates. Update counts down frame, then calls Reinitialize once, which
 * fetches and loads the HighScore service and adds one entry per score string, or one line
 * explaining why there are none. After that, Blue clears every score and leaves, while Accept and
 * Cancel just leave.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using ValviLor.GameLib;
using ValviLor.GameLib.Config;
using ValviLor.GameLib.Managers;

namespace ValviLor.AutoMorpion
{
    class HighScoreScreen : MenuScreen
    {
        HighScore hs;
        bool initialized;

        /// <summary>
        /// Focused updates to skip before loading: with 6, the scores load on the seventh focused
        /// update and input is first read on the eighth.
        /// </summary>
        int frame;

        public HighScoreScreen(Game game)
            : base(game)
        {
            frame = 6;

            Title = GameLibText.HighScoresTitle;
            Notation = new[]
            {
                "Image:UIImages/ClearHighScores",   //X
                "Image:UIImages/Finished",          //A B
            };
            NotationImageMarker = "Image:";

            // Every entry colour is set to the first selected colour, and throbbing is off, so no
            // row stands out as a selection.
            EntryUnselectedColor = EntrySelected1Color;
            EntrySelected2Color = EntrySelected1Color;
            AutoScroll = true;
            SelectionThrobs = false;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        void Reinitialize()
        {
            hs = GameHelper.GetService<HighScore>(Game.Services);

            if (hs == null)
            {
                Leave();
            }

            hs.Load();

            var dat = hs.AsStrings();

            var gm = GameHelper.GetService<GuideManager>(Game.Services);
            // With no scores, a single line says why: no storage device chosen, worded differently
            // in trial mode, or simply no scores yet.
            if (dat == null || dat.Count() == 0)
            {
                if (gm.GetStorageDevice(null) == null)
                {
                    if (Guide.IsTrialMode)
                    {
                        AddEntry(GameLibText.HighScoresTrialMode, "");
                    }
                    else
                    {
                        AddEntry(GameLibText.NoStorageDevice, "");
                    }
                }
                else AddEntry(GameLibText.HighScoresNone, "");
            }
            else
            {
                foreach (var s in dat) AddEntry(s, "");
            }

            initialized = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (Focus != BollFocus.Mine) return;

            if (0 < frame)
            {
                frame--;
                return;
            }

            if (!initialized)
            {
                Reinitialize();
                return;
            }

            // Blue also matches the next line, so clearing the scores always closes the screen as
            // well.
            if (Input == UIInput.Blue) hs.DeleteAll();

            if (Input == UIInput.Blue || Input == UIInput.Accept || Input == UIInput.Cancel) Leave();
        }
    }
}

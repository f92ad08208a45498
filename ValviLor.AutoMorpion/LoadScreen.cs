/*
 * Lists the player's saved games in a menu, newest first, and reports the choice through the
 * shared StandardLoadScreen object. Initialize finds the GuideManager and, if the controlling
 * player has a storage device, reads the save list; AddSelections then adds one entry per save,
 * tagged with its game ID. Pressing yellow on an entry deletes that save, and any other button
 * records it in the StandardLoadScreen and leaves. DoLoad, a static method, queues a
 * TransitionScreen action that builds the play components from sls.LoadFile. Whenever no saves
 * remain, NoSavedGames is set and the screen leaves.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using ValviLor.GameLib;
using ValviLor.GameLib.Managers;



namespace ValviLor.AutoMorpion
{
    internal class LoadScreen : MenuScreen
    {
        private StandardLoadScreen sls;
        /// <summary>
        /// Stays null when Initialize finds no storage device; Update treats null and empty the
        /// same way.
        /// </summary>
        private PlayHost.SaveStruct[] games;
        private GuideManager gm;

        public LoadScreen(Game game, StandardLoadScreen sls) : base(game)
        {
            this.sls = sls;
            Title = GameLibText.LoadSelectFile;
            Notation = new string[] {
                "Image:UIImages/Cancel",
                "Image:UIImages/LoadGame",
                "Image:UIImages/DeleteGame",
            };
            NotationImageMarker = "Image:";
            YellowOK = true;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        public static void DoLoad(Game game, StandardLoadScreen sls)
        {
            // The action runs later inside the TransitionScreen, so sls.LoadFile is read at that
            // time rather than when DoLoad is called.
            TransitionScreen ts = new TransitionScreen(
                game, new System.Func<Game, bool>[0]);
            System.Func<Game, bool> tf =
                new System.Func<Game, bool>((Game g) =>
                {
                    BackgroundScreen.CloseAll(g);
                    g.Components.Add(new PlayBackground(g));
                    PlayHost ph = new PlayHost(g, (PlayHost.SaveStruct)sls.LoadFile);
                    PlayScreen ps = new PlayScreen(g);
                    game.Components.Add(ph);
                    game.Components.Add(ps);
                    return (true);
                }
            );
            ts.AddActions(new System.Func<Game, bool>[] { tf });
            game.Components.Add(ts);
        }

        private void AddSelections()
        {
            int i = 0;

            // Comparing y to x reverses the usual order, so the most recent SavedTime comes first.
            System.Array.Sort(
                games,
                delegate(PlayHost.SaveStruct x, PlayHost.SaveStruct y)
                {
                    return (System.DateTime.Compare(y.SavedTime, x.SavedTime));
                });
            foreach (PlayHost.SaveStruct s in games)
            {
                // Fractions of a second are dropped; 125 seconds gives "00:02:05", which the next
                // step shortens to "02:05".
                System.TimeSpan ts = System.TimeSpan.FromSeconds((int)s.SecondsGame);
                string shorttimestr = ts.ToString();
                if ("00:" == shorttimestr.Substring(0, 3))
                {
                    shorttimestr = shorttimestr.Substring(3);
                }
                // The value shown after "Score" is s.MoveCount, formatted with at least one digit.
                string entryStr = string.Format("Saved {3}\n  Played {2}    Type {0}   Score {1:##0}",
                    s.GameVariant, s.MoveCount,
                    shorttimestr, s.SavedTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // The game ID as text; action parses it back with long.Parse to find the file, and
                // RemoveEntry uses it to find the entry.
                string tag = s.GameID.ToString();

                // A fresh local for each pass, so each delegate keeps its own save whatever the
                // language version's foreach scoping.
                PlayHost.SaveStruct s1 = s;
                AddEntry(entryStr, "", tag,
                    delegate(object sender, PlayerIndexEventArgs e)
                    {
                        action(sender, e, s1);
                    });
                // The test uses i before the increment, so the loop breaks after the 52nd entry.
                if (50 < i++)
                    break;
            }
            if (i == 0)
            {
                sls.NoSavedGames = true;
                Leave();
            }
        }

        private void action(object sender, PlayerIndexEventArgs e, PlayHost.SaveStruct entry)
        {
            // Yellow deletes the save; any other button loads it.
            if (e.Button == UIInput.Yellow)
            {
                // The container is opened for the player who pressed the button; a null container
                // stores the guide's exception as the failure.
                using (StorageContainer sc = gm.OpenSC(e.PlayerIndex, LoadSave.ContainerName))
                {
                    if (sc == null)
                    {
                        gm.FailedDelete = gm.GuideException;
                    }
                    else
                    {
                        try
                        {
                            // When no path is returned, nothing is deleted but the entry is still
                            // removed; a parse or file error is kept in FailedDelete and the entry
                            // stays.
                            string path = LoadSave.SaveFileName(sc, long.Parse(e.Tag));
                            if (path != null)
                                System.IO.File.Delete(path);
                            RemoveEntry(e.Tag);
                        }
                        catch (System.Exception ex)
                        {
                            gm.FailedDelete = ex;
                        }
                    }
                }
                // Checked after every delete attempt, failed or not.
                if (menuEntries.Count == 0)
                {
                    sls.NoSavedGames = true;
                    Leave();
                }
            }
            else
            {
                // Both the tag and the save are stored before leaving.
                sls.LoadFileName = e.Tag;
                sls.LoadFile = entry;
                Leave();
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            gm = GameHelper.GetService<GuideManager>(Game.Services);
            if (gm.GetStorageDevice(Controller) != null)
            {
                games = LoadSave.LoadGameList(Game, (PlayerIndex)Controller);
            }
            if (games != null)
            {
                if (0 < games.Length)
                    AddSelections();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Checked every frame, so a missing or empty list closes the screen.
            if (games == null || games.Length == 0)
            {
                sls.NoSavedGames = true;
                Leave();
            }
        }
    }
}

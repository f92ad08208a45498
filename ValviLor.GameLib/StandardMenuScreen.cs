/*
 * An abstract menu screen that gives game menus ready-made entries through AddMME_* methods, each
 * pairing a GameLibText label and help string with a handler captured in a lambda. Play and
 * quit-to-main-menu handlers queue the caller's MenuInvoke on a TransitionScreen. Load and
 * quit-to-main-menu can first show a MessageScreen question when
 * StandardGameOptions.SaveIsInteresting is true, and its answer either continues or leaves this
 * menu. Guide.IsTrialMode decides whether quitting goes to the marketplace or the dashboard and
 * whether a Buy entry appears at all. A GuideManager Purchased event removes that entry again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using ValviLor.GameLib.Config;
using ValviLor.GameLib.Managers;

namespace ValviLor.GameLib
{
    public abstract class StandardMenuScreen : MenuScreen
    {
        /// <summary>
        /// Create your own MenuScreen for your game and expect (at least) to want a main (initial)
        /// screen and a subordinate choose-a-level screen (with a higher DrawOrder for MenuScreens).
        /// </summary>
        /// <param name="game">your game</param>
        public StandardMenuScreen(Game game) : base(game)
        { }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// ts and action are captured now but used only when the entry is chosen, so ts may be null
        /// here.
        /// </summary>
        public void AddMME_QuitToMainMenu(TransitionScreen ts, MenuInvoke action)
        {
            AddEntry(
                GameLibText.MenuQuitToMainMenu, GameLibText.MenuQuitToMainMenuHelp,
                (sender, e) => ActionMME_QuitMMAsk(sender, e, ts, action)
                );
        }

        /// <summary>
        /// Maybe a confirmation question, then <see cref="ActionMME_QuitMMConfirm"/> or <see cref="ActionMME_QuitMMAbrupt"/>.
        /// </summary>
        void ActionMME_QuitMMAsk(object sender, PlayerIndexEventArgs e, TransitionScreen ts, MenuInvoke action)
        {
            // This is an example of why GameLib.Config exists.
            if (!StandardGameOptions.SaveIsInteresting)
            {
                // When saving doesn't matter, nothing is lost by quitting, so the question is
                // skipped and the quit happens at once.
                ActionMME_QuitMMAbrupt(sender, e, ts, action);
                return;
            }

            MessageScreen ms = new MessageScreen(e.Game);
            ms.ImageName = "UIImages/ReallyQuit";
            ms.Message = null;
            // Any of these buttons dismisses the question; ActionMME_QuitMMConfirm then decides
            // from which one was pressed.
            ms.LeaveButtons = new Buttons[] { Buttons.A, Buttons.B, Buttons.Back, Buttons.Start };
            ms.Dink = Game.Content.Load<SoundEffect>("SoundEffects/Dink");
            // The lambda carries the original sender, event args, ts and action so the
            // confirmation can finish the same quit.
            ms.OnLeavePress += (key, button) => ActionMME_QuitMMConfirm(key, button, sender, e, ts, action);
            Game.Components.Add(ms);
        }

        /// <summary>
        /// If the user pressed a button other than A, leave. Otherwise <see cref="ActionMME_QuitMMAbrupt"/>.
        /// </summary>
        void ActionMME_QuitMMConfirm(Keys? key, Buttons? button, object sender, PlayerIndexEventArgs e, TransitionScreen ts, MenuInvoke action)
        {
            // A null button counts as yes, like A; B, Back or Start leave this menu and return to
            // it unchanged.
            if (button == null || button == Buttons.A)
                ActionMME_QuitMMAbrupt(sender, e, ts, action);
            else
                this.Leave();
        }

        /// <summary>
        /// Quit to the main (initial) screen. Might use a <see cref="TransitionScreen"/>.
        /// </summary>
        void ActionMME_QuitMMAbrupt(object sender, PlayerIndexEventArgs e, TransitionScreen ts, MenuInvoke action)
        {
            // The MenuInvoke gets the Game and PlayerIndex from the event that selected the entry,
            // not from this screen.
            Func<Game, bool> jump = delegate(Game g)
            {
                action(e.Game, e.PlayerIndex);
                return true;
            };

            // With no ts supplied, a new TransitionScreen is made on each selection; a supplied ts
            // is shared and gets another jump added each time the entry is chosen.
            if (ts == null)
                ts = new TransitionScreen(Game);

            ts.AddActions(jump);
            Game.Components.Add(ts);
        }

        /// <summary>
        /// The handler that was attached is also returned, so the caller can trigger the same quit
        /// from elsewhere.
        /// </summary>
        public EventHandler<PlayerIndexEventArgs> AddMME_Quit()
        {
            EventHandler<PlayerIndexEventArgs> result;
            // The assignment inside the argument both stores the chosen handler in result and
            // passes it to AddEntry.
            if (Guide.IsTrialMode)
                AddEntry(GameLibText.MenuQuitToMarketplace, GameLibText.MenuQuitToMarketplaceHelp, result = ActionMME_QuitToMarketplace);
            else
                AddEntry(GameLibText.MenuQuitToDashboard, GameLibText.MenuQuitToDashboardHelp, result = ActionMME_QuitToDashboard);
            return result;
        }

        void ActionMME_QuitToMarketplace(object sender, PlayerIndexEventArgs e)
        {
            TransitionScreen ts = new TransitionScreen(Game, (g) =>
                {
                    // If adding the purchase screen throws, the game exits directly instead.
                    try
                    {
                        g.Components.Add(new StandardPurchaseScreen(Game) { ThenExit = true });
                        // Set after the purchase screen is added, so the game ends once the last
                        // stackable screen closes, which here includes the purchase screen.
                        BackgroundScreen.ExitGameOnLastStackableClose = true;
                    }
                    catch (Exception)
                    {
                        g.Exit(); 
                    }
                    // base.Dispose calls MenuScreen's Dispose non-virtually on this menu, so any
                    // override further down the hierarchy is bypassed.
                    base.Dispose();
                    return true;
                });
            Game.Components.Add(ts);
        }

        void ActionMME_QuitToDashboard(object sender, PlayerIndexEventArgs e)
        {
            // Set before the transition, so when the stackable screens close in turn the game
            // exits.
            BackgroundScreen.ExitGameOnLastStackableClose = true;
            TransitionScreen ts = new TransitionScreen(Game, (g) =>
                {
                    base.Dispose();
                    return true;
                });
            Game.Components.Add(ts);
        }

        public void AddMME_SaveGame(MenuInvoke action)
        {
            AddEntry(GameLibText.MenuSaveGame, GameLibText.MenuSaveGameHelp,
                (sender, e) => action(e.Game, e.PlayerIndex));
        }

        public void AddMME_LoadGame(MenuInvoke action)
        {
            AddEntry(GameLibText.MenuLoadGame, GameLibText.MenuLoadGameHelp,
                (sender, e) => action(e.Game, e.PlayerIndex));
        }

        public void AddMME_LoadGameP(MenuInvoke action)
        {
            AddEntry(GameLibText.MenuLoadGame, GameLibText.MenuLoadGameHelp,
                (sender, e) => ActionMME_LoadAsk(sender, e, action));
        }

        void ActionMME_LoadAsk(object sender, PlayerIndexEventArgs e, MenuInvoke action)
        {
            // This is an example of why GameLib.Config exists.
            if (!StandardGameOptions.SaveIsInteresting)
            {
                ActionMME_LoadAbrupt(sender, e, action);
                return;
            }

            MessageScreen ms = new MessageScreen(e.Game);
            ms.ImageName = "UIImages/ReallyLoad";
            ms.Message = null;
            ms.LeaveButtons = new Buttons[] { Buttons.A, Buttons.B, Buttons.Back, Buttons.Start };
            ms.Dink = Game.Content.Load<SoundEffect>("SoundEffects/Dink");
            ms.OnLeavePress += (key, button) => ActionMME_LoadConfirm(key, button, sender, e, action);
            Game.Components.Add(ms);
        }

        void ActionMME_LoadConfirm(Keys? key, Buttons? button, object sender, PlayerIndexEventArgs e, MenuInvoke action)
        {
            if (button == null || button == Buttons.A)
                ActionMME_LoadAbrupt(sender, e, action);
            else
                this.Leave();
        }

        void ActionMME_LoadAbrupt(object sender, PlayerIndexEventArgs e, MenuInvoke action)
        {
            throw new NotImplementedException("This needs work!");
        }

        /// <summary>
        /// Only one-player play is accepted; any other player count throws while the menu is being
        /// built, not when the entry is chosen.
        /// </summary>
        public void AddMME_PlayLocal(int minPlayers, int maxPlayers, TransitionScreen ts, MenuInvoke action)
        {
            if (minPlayers != 1 || maxPlayers != 1)
                throw new ArgumentException("AddMME_PlayLocal only supports single player now.");

            AddEntry(GameLibText.MenuPlay1L, GameLibText.MenuPlay1LHelp,
                (sender, e) => ActionMME_Play1L(sender, e, ts, action));
        }

        /// <summary>
        /// Same pattern as ActionMME_QuitMMAbrupt: the caller's action runs from the transition,
        /// with a null ts replaced by a fresh one.
        /// </summary>
        void ActionMME_Play1L(object sender, PlayerIndexEventArgs e, TransitionScreen ts, MenuInvoke action)
        {
            Func<Game, bool> jump = delegate(Game g)
            {
                action(e.Game, e.PlayerIndex);
                return true;
            };

            if (ts == null)
                ts = new TransitionScreen(Game);

            ts.AddActions(jump);
            Game.Components.Add(ts);
        }

        /// <summary>
        /// Same label as AddMME_PlayLocal, but the action runs directly with no TransitionScreen.
        /// </summary>
        public void AddMME_PlayChoice(MenuInvoke action)
        {
            AddEntry(GameLibText.MenuPlay1L, GameLibText.MenuPlay1LHelp,
                (sender, e) => action(e.Game, e.PlayerIndex));
        }

        public void AddMME_Help(MenuInvoke action)
        {
            AddEntry(GameLibText.MenuHelp, GameLibText.MenuHelpHelp,
                (sender, e) => action(e.Game, e.PlayerIndex));
        }

        public void AddMME_Options(MenuInvoke action)
        {
            AddEntry(GameLibText.MenuOptions, GameLibText.MenuOptionsHelp,
                (sender, e) => action(e.Game, e.PlayerIndex));
        }

        /// <summary>
        /// FX, DL and BM choose which volume controls OptionsVolumeScreen adjusts; TestFX and
        /// TestDL are handed to its test-name properties.
        /// </summary>
        public void AddMME_OptionVolume(bool FX, bool DL, bool BM, string TestFX, string TestDL)
        {
            AddEntry(GameLibText.MenuOptionsVolume, GameLibText.MenuOptionsVolumeHelp,
                (sender, e) => ActionMME_OptionsVolume(sender, e, FX, DL, BM, TestFX, TestDL));
        }

        /// <summary>
        /// Set the volume controls.
        /// </summary>
        void ActionMME_OptionsVolume(object sender, PlayerIndexEventArgs e, bool FX, bool DL, bool BM, string TestFX, string TestDL)
        {
            OptionsVolumeScreen ovs = new OptionsVolumeScreen(e.Game);
            ovs.AdjustFX = FX;
            ovs.AdjustDL = DL;
            ovs.AdjustBM = BM;
            ovs.TestFXName = TestFX;
            ovs.TestDLName = TestDL;
            Game.Components.Add(ovs);
        }

        /// <summary>
        /// Add an entry for saving options.
        /// </summary>
        public void AddMME_OptionsSave()
        {
            AddEntry(GameLibText.MenuOptionsSave, GameLibText.MenuOptionsSaveHelp,
                ActionMME_OptionsSave);
        }

        void ActionMME_OptionsSave(object sender, PlayerIndexEventArgs e)
        {
            System.Diagnostics.Debugger.Break();
        }

        /// <summary>
        /// Just leave this (options? somethingElse?) menu.
        /// </summary>
        public void AddMME_OptionsUse()
        {
            // Leaving is all this does; any option changes stay as they are.
            AddEntry(GameLibText.MenuOptionsUse, GameLibText.MenuOptionsUseHelp,
                (object sender, PlayerIndexEventArgs e) => this.Leave());
        }

        /// <summary>
        /// Add the ability to transition into the Buy-me screen.
        /// </summary>
        public void AddMME_Buy(params Action[] DoAlso)
        {
            // Outside trial mode there is no Buy entry and no Purchased subscription.
            if (!Guide.IsTrialMode)
                return;

            // The "MME_BUY" tag is what RemoveBuy later uses to find and remove this entry.
            AddEntry(GameLibText.MenuBuy, GameLibText.MenuBuyHelp, "MME_BUY",
                delegate(object sender, PlayerIndexEventArgs e)
                {
                    StandardPurchaseScreen sps = new StandardPurchaseScreen(e.Game);
                    // DoAlso actions are hooked only if the game was a trial when Buy was chosen,
                    // and they run on close only if it no longer is, i.e. after a purchase.
                    if (DoAlso != null && Guide.IsTrialMode)
                        sps.OnClose += () =>
                        {
                            if (!Guide.IsTrialMode)
                                foreach (Action act in DoAlso)
                                    act();
                        };
                    e.Game.Components.Add(sps);
                });

            // Purchased removes the Buy entry; unsubscribing on close stops GuideManager from
            // reaching this screen after it closes.
            GuideManager gm = GameHelper.GetService<GuideManager>(this.Game.Services);
            gm.Purchased += RemoveBuy;
            this.OnClose += () => gm.Purchased -= RemoveBuy;
        }

        void RemoveBuy(object sender, EventArgs ev)
        {
            this.RemoveEntry("MME_BUY");
        }

        public void AddMME_HighScores(MenuInvoke action)
        {
            AddEntry(GameLibText.MenuHighScores, GameLibText.MenuHighScoresHelp,
                (sender, e) => action(e.Game, e.PlayerIndex));
        }

        /// <summary>
        /// Resume only leaves this menu, uncovering whatever screen lies beneath it.
        /// </summary>
        public void AddMME_Resume()
        {
            AddEntry(GameLibText.MenuResume, GameLibText.MenuResumeHelp,
                (sender, e) => this.Leave());
        }

        /// <summary>
        /// Shape of every caller-supplied action: the game and the controller that chose the entry.
        /// </summary>
        public delegate void MenuInvoke(Game game, PlayerIndex controller);
    }
}

/*
 * Builds the main menu: each entry's handler pushes the screens that entry needs onto the game's
 * component list. LoadMainMenu disposes any running PlayHost, closes background screens and adds a
 * fresh background and menu, so callers can use it to return here from play. Cancel on the menu is
 * routed to the Quit entry's handler, and every update also checks for controller disconnection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using ValviLor.GameLib;
using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;

namespace ValviLor.AutoMorpion
{
    class MainMenu : StandardMenuScreen
    {
        IMessageDisplay message;

        /// <summary>
        /// Handler returned by AddMME_Quit; OnCancel invokes it directly, and the constructor sets
        /// it before any input can arrive.
        /// </summary>
        EventHandler<PlayerIndexEventArgs> QuitHandler;

        public MainMenu(Game game)
            : base(game)
        {
            AddMME_PlayChoice((Game g, PlayerIndex p) =>
            {
                g.Components.Add(new SelectVariantScreen(g));
                // SelectVariantScreen leaves on its first focused update unless this player's
                // controller is signed in by then.
                g.Components.Add(new GuideManager.SignInScreen(g, 1, false, p));
            });
            AddMME_LoadGame((Game g, PlayerIndex p) =>
            {
                // Trial mode gets no load screen: it asks for a high-score storage device and then
                // shows the purchase screen.
                if (Guide.IsTrialMode)
                {
                    Game.Components.Add(new GuideManager.StorageScreen(Game, null, GameLibText.PromptHighScoreStorage));
                    Game.Components.Add(new StandardPurchaseScreen(Game));
                }
                else
                {
                    var gm = GameHelper.GetService<GuideManager>(g.Services);
                    // Storage cancels are cleared before the load path's storage prompt is added;
                    // that prompt goes after the load screen and before the sign-in screen.
                    gm.ClearStorageCancels();
                    g.Components.Add(new StandardLoadScreen(g)
                    {
                        DoLoadSelect = (gg, sls) =>
                        {
                            gg.Components.Add(new LoadScreen(gg, sls));
                        },
                        DoLoad = (gg, sls) =>
                        {
                            LoadScreen.DoLoad(gg, sls);
                        },
                    });
                    g.Components.Add(new GuideManager.StorageScreen(g, p, GameLibText.PromptSaveGameStorage));
                    g.Components.Add(new GuideManager.SignInScreen(g, 1, false, p));
                }

            });
            AddMME_Help((Game g, PlayerIndex p) =>
            {
                g.Components.Add(new HelpScreen(g, true));
            });
            AddMME_Buy(() =>
            {
                Game.Components.Add(new GuideManager.StorageScreen(Game, null, GameLibText.PromptHighScoreStorage));
            });
            AddMME_Options((Game g, PlayerIndex p) =>
            {
                Game.Components.Add(new OptionsScreen(g));
            });
            AddMME_HighScores((Game g, PlayerIndex p) =>
            {
                Game.Components.Add(new HighScoreScreen(g));
                Game.Components.Add(new GuideManager.StorageScreen(g, null, GameLibText.PromptHighScoreStorage));
                if (Guide.IsTrialMode) Game.Components.Add(new StandardPurchaseScreen(Game));
            });
            QuitHandler = AddMME_Quit();

            Notation = new[]
            {
                " ",
            };
        }

        public static void LoadMainMenu(Game g, params IGameComponent[] extras)
        {
            var host = GameHelper.GetService<PlayHost>(g.Services);
            if (host != null) host.Dispose();

            BackgroundScreen.CloseAll(g);
            g.Components.Add(new MenuBackground(g));
            g.Components.Add(new MainMenu(g)
            {
                Title = GameLibText.MenuMainTitle
            });
            // Reset on every return to the main menu, before any extras are added.
            StandardGameOptions.SaveIsInteresting = false;
            // Extras are added after the menu, in the order passed, so they come later in the
            // component list than MainMenu.
            foreach (var extra in extras)
            {
                g.Components.Add(extra);
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            message = GameHelper.GetService<IMessageDisplay>(Game.Services);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
            // The event args carry UIInput.Cancel, so backing out of the main menu runs exactly
            // the Quit entry's handler.
            QuitHandler(this, new PlayerIndexEventArgs(Game, playerIndex, UIInput.Cancel, null));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            UpdateDisconnection(0);
        }
    }
}

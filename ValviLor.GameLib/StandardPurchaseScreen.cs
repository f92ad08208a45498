using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Trial upsell screen: lists the benefits, asks the player to buy, walks them through sign-in
    /// and the marketplace, then thanks them once the game is no longer a trial.
    /// </summary>
    public class StandardPurchaseScreen : MenuScreen
    {
        private enum States
        {
            Init,
            StartThanks,
            EndThanks,
            AskBuy,
            StartLogin,
            EndLogin,
            StartMarketplace,
            PurchaseFailed
        }

        private bool wasTrialMode;
        private int cdi;
        private GuideManager gm;
        private bool showChoices;
        public string[] BenefitsText { get; set; }
        private States state;
        public string[] ThanksText { get; set; }
        public string ThanksTitle { get; set; }
        public string[] ThanksNotation { get; set; }

        public bool ThenExit { get; set; }
        private Texture2D choices;

        #region Initialization
        public StandardPurchaseScreen(Game game)
            : base(game)
        {
            // Every colour is set to the selected colour so the benefit lines all look alike and
            // none appears to be a chosen entry.
            EntryUnselectedColor = EntrySelected1Color;
            EntrySelected2Color = EntrySelected1Color;
            AutoScroll = true;
            NotationImageMarker = "Image:";
            CenterText = true;

            // Sampled here and again in Initialize; if the game was already unlocked when this
            // screen was made, Update closes it on its first pass.
            wasTrialMode = Guide.IsTrialMode;
            state = States.Init;
            Title = GameLibText.SSTSTitle;
            BenefitsText = new string[6] {GameLibText.STSS1, GameLibText.STSS2, GameLibText.STSS3, GameLibText.STSS4,
				GameLibText.STSS5, GameLibText.STSS6};
            Notation = new string[4] {"Image:UIImages/PurchaseGame", "Image:UIImages/PlayTrialGame", "Image:UIImages/Only80Points", " "};
            // cdi is passed to UpdateDisconnection; it is 3 while the buy choices show and becomes
            // 1 once SayThanks leaves a single resume choice.
            cdi = 3;

            // when thank you appears, there will be no more notation
            // because there will be no choices.  But have two strings
            // to prevent exception from strings index out of bounds error.
            ThanksNotation = new string[2] { "Image:UIImages/AResume", " " };
            ThanksTitle = GameLibText.SSTSThanksTitle;
            ThanksText = new string[4] { GameLibText.SSTSThanks1, GameLibText.SSTSThanks2, GameLibText.SSTSThanks3, GameLibText.SSTSThanks4 };

            // Do not allow user to move away only to later discover that the 
            // screen selection moves
            SelectionThrobs = false;
        }

        public override void Initialize()
        {
            base.Initialize();

            foreach (string text in BenefitsText)
            {
                // Every benefit line carries the "TRIAL" tag so SayThanks can remove them all with
                // one RemoveEntry call.
                AddEntry(text, "", "TRIAL");
            }
            if (ThenExit)
            {
                // When the game exits afterwards, the second hint image becomes a no-thanks prompt
                // and the choices picture shows unlock-or-quit instead of unlock-or-play.
                Notation[1] = "Image:UIImages/YNoThanks";
                choices = Game.Content.Load<Texture2D>("UIImages/UnlockQuit");
            }
            else
            {
                choices = Game.Content.Load<Texture2D>("UIImages/UnlockPlay");
            }
            gm = GameHelper.GetService<GuideManager>(Game.Services);
            // Clears any exception left from an earlier purchase attempt, so a later failure
            // report reflects only this visit.
            gm.GuideException = null;
            // Re-sampled after base.Initialize so the close check in Update uses the trial state
            // at the moment the screen goes live.
            wasTrialMode = Guide.IsTrialMode;
        }

        #endregion

        /// <summary>
        /// Remove TRIAL line.  Set button choices to continue.  
        /// Switch Title and lines to a new four line text they gave us.
        /// </summary>
        protected void SayThanks()
        {
            RemoveEntry("TRIAL");

            Notation = ThanksNotation;
            Title = ThanksTitle;
            foreach (string text in ThanksText)
            {
                AddEntry(text, "");
            }

            cdi = 1;
        }


        #region Update and Draw


        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Update the menu.
            base.Update(gameTime);

            // wasTrialMode is never updated after Initialize, so a purchase made while this screen
            // is open does not close it; the flow moves to the thank-you pages instead.
            if (!wasTrialMode)
            {
                Close();
                return;
            }
            UpdateDisconnection(cdi);
            // Only the screen holding focus advances, so the state machine pauses while the
            // sign-in, marketplace or message screens it adds are on top.
            if (Focus != StackableBoll.BollFocus.Mine)
            {
                return;
            }

            // Stage flow for switch on the state of the StandardPurchaseScreen.
            // If the user has already purchased the game then state goes to StartThanks.
            // Otherwise the state goes to AskBuy.
            if (state == States.Init)
            {
                if (!Guide.IsTrialMode)
                {
                    // Reached when Guide.IsTrialMode turns false during this screen, typically
                    // after returning from the marketplace with the purchase done.
                    state = States.StartThanks;
                }
                else
                {
                    state = States.AskBuy;
                }
            }

            // Stage flow to StartThanks is skipped over if user has already purchased game.
            // The first time through State goes to EndThanks.
            else if (state == States.StartThanks)
            {
                showChoices = false;
                SayThanks();
                state = States.EndThanks;
            }

            // State goes to Leave when user has seen the thank you screen.
            else if (state == States.EndThanks)
            {
                if ((Input == UIInput.Accept) ||
                    (Input == UIInput.Back) ||
                    (Input == UIInput.Yellow) ||
                    (Input == UIInput.Blue))
                {
                    Leave();
                }
            }

            // When the user has not yet purchased the game provide opportunity to cancel
            // or proceed with purchase.
            // * If user decides not purchase after all go to Leave.
            // Skip the thank you (because they have not yet purchased the game).
            // * If user decides to purchase move on to the StartLogin state.
            // * If user presses accept or cancel tell them which choices they can make.
            // Next cycle of Stage go back to this case which is when they see the 
            // Yellow and Blue choices on the screen.
            else if (state == States.AskBuy)
            {
                if (!Guide.IsTrialMode)
                {
                    // The game was unlocked elsewhere; going back to Init lets the next frame
                    // route to the thank-you pages.
                    state = States.Init;
                }
                else
                {
                    if (Input == UIInput.Yellow)
                    {
                        if (Sounds != null)
                        {
                            Sounds.PlayCancel();
                        }
                        Leave();
                    }
                    else if (Input == UIInput.Blue)
                    {
                        if (Sounds != null)
                        {
                            Sounds.PlayAccept();
                        }
                        state = States.StartLogin;
                    }
                    else if ((Input == UIInput.Accept) ||
                    (Input == UIInput.Cancel))
                    {
                        if (Sounds != null)
                        {
                            Sounds.PlayError();
                        }
                        // Accept and Cancel are not valid answers here; the error sound plays and
                        // Draw then shows the picture of the real choices.
                        showChoices = true;
                    }
                }
            }

            // Provoke sign-in guide if needed.
            else if (state == States.StartLogin)
            {
                // If they can't buy, then ask them to log in.
                if (!gm.AllowPurchase(Controller.Value))
                {
                    // The sign-in screen is only added when purchasing is not allowed yet;
                    // EndLogin then runs once this screen has focus again.
                    Game.Components.Add(new GuideManager.SignInScreen(Game, 1, true, Controller));
                }
                state = States.EndLogin;
            }

            // Determine if they were not able to sign in.
            else if (state == States.EndLogin)
            {
                // If they still can't purchase, then complain.
                if (!gm.AllowPurchase(Controller.Value))
                {
                    state = States.PurchaseFailed;
                }
                else
                {
                    state = States.StartMarketplace;
                }
            }

            // Start the marketplace guide
            else if (state == States.StartMarketplace)
            {
                try
                {
                    Guide.ShowMarketplace(Controller.Value);
                    // Returning to Init after the marketplace rechecks IsTrialMode, so a finished
                    // purchase leads to thanks and an abandoned one back to AskBuy.
                    state = States.Init;
                }
                // Tell them that the purchase request failed for some reason.
                catch (GamerServicesNotAvailableException e)
                {
                    // The exception is kept on the GuideManager so other code can read why the
                    // purchase failed.
                    gm.GuideException = e;
                    state = States.PurchaseFailed;
                }
            }

            // Inform them that the purchase request failed.
            else if (state == States.PurchaseFailed)
            {
                Game.Components.Add(new MessageScreen(Game) { Message = GameLibText.SSTSPurchaseFailed });
                // The failure message is added before leaving so it stays on screen after this
                // menu closes.
                Leave();
            }

        }

        /// <summary>
        /// When the user has not yet purchased the game and we are in the AskBuy
        /// state provide further instructions by showing them the image
        /// of the two choices below the last entry.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if ((state == States.AskBuy) && showChoices)
            {
                // The choices picture sits 1.2 line spacings below the last menu entry, so
                // MenuEntries must hold at least one entry here.
                float y = MenuEntries[MenuEntries.Count - 1].Position.Y + (entryFont.LineSpacing * 1.2f);
                float x = (Game.GraphicsDevice.Viewport.Width - choices.Width) / 2f;

                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM);
                // Alpha follows TransitionPosition so the picture fades in and out with the rest
                // of the screen.
                batch.Draw(choices, new Vector2(x, y), new Color(Color.White, TransitionPosition));
                batch.End();
            }
        }


        #endregion

        /// <summary>
        /// Cancel does not close this screen; it only plays the error sound, so the player must
        /// answer with Yellow or Blue.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            if (Sounds != null)
            {
                Sounds.PlayError();
            }
        }

    }
}

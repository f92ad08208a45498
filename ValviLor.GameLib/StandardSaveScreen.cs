#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using ValviLor.GameLib.Managers;
using StorageDevice = Microsoft.Xna.Framework.Storage.StorageDevice;
using StorageContainer = Microsoft.Xna.Framework.Storage.StorageContainer;
#endregion

namespace ValviLor.GameLib
{
    /// <summary>
    /// This is the "dummy" screen for saving it handles the boilerplate details of
    /// locating the device, confirming the save, etc.
    /// The user of this screen only has to provide a saving method, as the action to
    /// be done once a storage device is successfully obtained (canceling=returns null).
    /// </summary>
    public class StandardSaveScreen : UIScreen
    {
        /// <summary>
        /// saving specific callback.
        /// </summary>
        public Action<Game, StandardSaveScreen> DoSave { get; set; }

        /// <summary>
        /// public property, allows external code to determine the fate of this screen.
        /// </summary>
        public bool Success { get; set; }
        public bool Cancelled { get; set; }
        public bool EnforceTrial { get; set; }

        private int stage=0;
        private GuideManager gm;

        public StandardSaveScreen(Game game)
            : base(game)
        {
            this.TransitionOnTime = 0;
            this.TransitionOffTime = 0;
            this.IsPopup = true;
        }

        public override void Initialize()
        {
            base.Initialize();
            gm = GameHelper.GetService<GuideManager>(Game.Services);
        }

        /// <summary>
        /// Steps through stages on successive updates, only while this screen holds focus: stage 0
        /// waits a frame, 1 gets storage and saves, 2 reports the result and leaves.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (Focus!=StackableBoll.BollFocus.Mine) { return; }
            // In trial mode, when storage is blocked, only a message is shown and no save is
            // tried.
            if ( Config.StandardGameOptions.TrialBlocksStorage && Guide.IsTrialMode) {
                Game.Components.Add(new MessageScreen(Game) {
                    Message=GameLibText.SaveNoTrial
                });
                Leave();
                return;
            }
            switch (stage) {
            case 0:
                stage=1;
                break;
            case 1:
                // A null device means the player cancelled the storage choice. DoSave must set
                // Success itself, else the outcome shows as a failure.
                if (gm.GetStorageDevice(Controller)==null) {
                    Cancelled = true;
                } else {
                    if (DoSave!=null) {
                        DoSave(this.Game,this);
                    }
                }
                stage=2;
                break;
            case 2:
                MessageScreen ms=new MessageScreen(Game);
                if (Success) {
                    ms.Message=GameLibText.SaveSuccess;
                    ms.Timeout = 4.0F;
                    Config.StandardGameOptions.SaveIsInteresting=false;
                } else if (Cancelled) {
                    ms.Message=GameLibText.SaveCancel;
                    ms.Timeout = 4.0F;
                } else {
                    // Failure text includes the error held by the guide manager, which must be set
                    // when saving fails; with no timeout the message stays until dismissed.
                    ms.Message=string.Format(GameLibText.SaveFail,gm.FailedSave.Message);
                }
                Game.Components.Add(ms);
                Leave();
                break;
            }
        }
    }
}

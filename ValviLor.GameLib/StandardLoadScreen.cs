/*
 * Runs a load flow that advances one stage per focused update. It can first ask for confirmation
 * through an image MessageScreen, then requires a storage device and calls the DoLoadSelect and
 * DoLoad callbacks. When no device is available, no saves exist or trial mode blocks storage, it
 * leaves with an explanatory message. DoLoadSelect receives this screen and can set NoSavedGames
 * or LoadFileName, which stage 3 reads before calling DoLoad.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;

namespace ValviLor.GameLib {
	public class StandardLoadScreen : UIScreen {
		/// <summary>
		/// Stage 0 confirms, 1 waits one update, 2 checks storage, 3 loads and 99 leaves; any other
		/// value does nothing.
		/// </summary>
		private int stage;
		private GuideManager gm;

		public string       LoadFileName = null;
		public Object       LoadFile     = null;
		public Boolean      NoSavedGames = false;
		public Action<Game, StandardLoadScreen> DoLoadSelect   { get; set; }
		public Action<Game, StandardLoadScreen> DoLoad   { get; set; }

		public StandardLoadScreen(Game game) : base(game) {
			stage = 0;
		}

		protected override void LoadContent() {
			base.LoadContent();
			gm = GameHelper.GetService<GuideManager>(Game.Services);
		}

		public override void Update(GameTime gameTime) {
			base.Update(gameTime);
			// Nothing advances unless this screen has focus.
			if (StackableBoll.BollFocus.Mine != Focus) { return; }
			// Without a GuideManager service the screen closes at once.
			if (gm == null) {
				Close();
				return;
			}
			// The trial check runs on every focused update, before any stage.
			if (StandardGameOptions.TrialBlocksStorage && Guide.IsTrialMode) {
				Game.Components.Add(new MessageScreen(Game) { Message = GameLibText.LoadNoTrial });
				Leave();
				return;
			}

			if (stage == 0) {
				if (StandardGameOptions.SaveIsInteresting) {
					MessageScreen ss = new MessageScreen(Game) {
						Message = null,
						ImageName = "UIImages/ReallyLoad",
						LeaveButtons = new Buttons[] {
							Buttons.A, Buttons.B, Buttons.Back, Buttons.Start
						},
						Dink = Game.Content.Load<SoundEffect>("SoundEffects/Dink"),
					};
					// A button other than A, such as B, cancels to stage 99; A or any key press,
					// which leaves button null, continues to stage 1.
					ss.OnLeavePress += (Keys? key, Buttons? button) => {
						if (button != null && button != Buttons.A) {
							stage = 99;
						} else {
							stage = 1;
						}
					};
					Game.Components.Add(ss);
				} else {
					stage = 1;
				}
			} else if (stage == 1) {
				// Spends one update between the confirmation and the storage check.
				stage = 2;
			} else if (stage == 2) {
				// When there is no device, shows the LoadCancel message and leaves.
				if (gm.GetStorageDevice(Controller) == null) {
					MessageScreen m = new MessageScreen(Game);
					m.Message = GameLibText.LoadCancel;
					Game.Components.Add(m);
					Leave();
					stage = 99;
					return;
				}
				stage = 3;
				// stage is set before the callback runs, so any stage the callback sets replaces
				// it.
				if (DoLoadSelect != null) { DoLoadSelect(Game, this); }
			} else if (stage == 3) {
				if (NoSavedGames) {
					MessageScreen m = new MessageScreen(Game);
					m.Message = GameLibText.LoadNoGames;
					Game.Components.Add(m);
					Leave();
					stage = 99;
					return;
				}
				// DoLoad runs only when a file name has been set; either way the next update
				// leaves.
				if (DoLoad != null && LoadFileName != null) { DoLoad(Game, this); }
				stage = 99;
			} else if (stage == 99) {
				Leave();
			}
		}
	}
}

/*
 * Shows a reconnect prompt that names the player whose controller dropped, and leaves once that
 * controller reports connected again. Static colour overrides, when set, replace the inherited
 * defaults at construction. Leave buttons are emptied, so gamepad presses no longer dismiss it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviLor.GameLib.Managers;

namespace ValviLor.GameLib {
	public class ControllerDisconnectScreen : MessageScreen {
		public static Color? DCSBackgroundFade = null;
		public static Color? DCSBoxColor = null;
		public static Color? DCSTextColor = null;

		public ControllerDisconnectScreen(Game game) : base(game) {
			if (DCSBackgroundFade != null) { BackgroundFade = (Color)DCSBackgroundFade; }
			if (DCSBoxColor != null) { BoxColor = (Color)DCSBoxColor; }
			if (DCSTextColor != null) { TextColor = (Color)DCSTextColor; }
			LeaveButtons = new Buttons[] { };
		}
		public override void Initialize() {
			base.Initialize();
			String et = ValviLor.GameLib.GameLibText.Controller;
			PlayerIndex? pi = null;
			// Prefers this screen's own Grab and otherwise falls back to im.Grab; with neither
			// set, the message keeps the generic controller text.
			if (null != Grab) { pi = Grab; } else if (null != im.Grab) { pi = im.Grab; }
			if (null != pi) {
				if (PlayerIndex.One == pi) { et = GameLibText.PlayerOne; }
				if (PlayerIndex.Two == pi) { et = GameLibText.PlayerTwo; }
				if (PlayerIndex.Three == pi) { et = GameLibText.PlayerThree; }
				if (PlayerIndex.Four == pi) { et = GameLibText.PlayerFour; }
			}
			Message = String.Format(ValviLor.GameLib.GameLibText.PleaseReconnect, et);
		}
		public override void Update(GameTime gameTime) {
			base.Update(gameTime);
			// Polled on every update after the base update; the screen leaves as soon as Grab's
			// controller is connected.
			if (im.IsConnected(Grab)) {
				Leave();
			}
		}
	}
}

/*
 * A popup that dims the screens beneath it and shows either a text message in a padded box or,
 * when Message is null, a centred image. It leaves on a new press of any configured key or button,
 * or when a positive Timeout runs out. Callers set its properties before adding it to
 * Game.Components, and LoadContent loads the font and image from the names those properties hold.
 * OnLeavePress fires once, on the first update whose DrawAction is Leave or Close, and the screen
 * removes itself from the component list when its content is unloaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;

namespace ValviLor.GameLib {
	public class MessageScreen : StackableScreen {
		/// <summary>
		/// Receives the key and button recorded at leave time; either can be null, and both stay
		/// null after a timeout.
		/// </summary>
		public event Action<Keys?, Buttons?> OnLeavePress;
		public event Action OnTimeout;

		public Color BackgroundFade { get; set; }

		public Color BoxColor { get; set; }
		public Color TextColor { get; set; }
		public string Message { get; set; }
		public Keys[]             LeaveKeys   { get; set; }
		public Buttons[]          LeaveButtons { get; set; }

		/// <summary>
		/// When set, only this player's buttons count; otherwise the screen's Controller is used.
		/// </summary>
		public PlayerIndex?       Grab     { get; set; }

		public SoundEffect        Dink        { get; set; }

		public string FontName    { get; set; }
		public Point  Padding     { get; set; }

		public string ImageName    { get; set; }

		/// <summary>
		/// Seconds left before the screen dismisses itself; zero or less disables the countdown.
		/// </summary>
		public Single Timeout { get; set; }

		private AudioManager am;

		private SpriteBatch   batch;
		private SpriteFont    font;
		private Texture2D     gradientTexture;
		private Texture2D     whitePixel;
		private Texture2D     imageTexture;

		private Keys?   key;
		private Buttons? button;

		public MessageScreen(Game game) : base(game) {
			IsPopup            = true;
			BackgroundFade     = new Color(0f, 0f, 0f, 0.7f);
			BoxColor           = Color.White;
			TextColor          = Color.White;
			Message            = "Error!";
			LeaveKeys          = new Keys[] { Keys.Enter, Keys.Escape, Keys.Space };
			LeaveButtons       = new Buttons[] { Buttons.Back, Buttons.Start, Buttons.A, Buttons.B };
			Grab               = null;
			FontName           = UIFontName.ErrorMsg;
			Padding            = new Point(32, 16);

			TransitionOnTime   = 0.3f;
			TransitionOffTime  = 0.5f;

			Timeout = 0.0f;
		}
		public override void Initialize() {
			base.Initialize();
		}
		protected override void LoadContent() {
			base.LoadContent();
			am = GameHelper.GetService<AudioManager>(Game.Services);
			font = Game.Content.Load<SpriteFont>(FontName);
			batch = new SpriteBatch(GraphicsDevice);
			gradientTexture = Game.Content.Load<Texture2D>("UtilityImages/Gradient");
			whitePixel = Game.Content.Load<Texture2D>("UtilityImages/WhitePixel");
			if (ImageName != null) { imageTexture = Game.Content.Load<Texture2D>(ImageName); }
		}
		protected override void UnloadContent() {
			base.UnloadContent();
			// Removes itself from Game.Components once its content is released.
			Game.Components.Remove(this);
		}
		public override void Update(GameTime gameTime) {
			base.Update(gameTime);
			if (OnLeavePress != null) {
				if ((ScreenAction.Leave == DrawAction) || (ScreenAction.Close == DrawAction)) {
					OnLeavePress(key, button);
					// Cleared after firing so the handler runs once even if DrawAction stays Leave
					// on later updates.
					OnLeavePress = null;
				}
			}
			// Timeout and input are handled only while this screen has focus; the OnLeavePress
			// dispatch above runs either way.
			if (BollFocus.Mine != Focus) { return; }
			if (0 < Timeout) {
				// Counts down in elapsed game seconds: for example, a Timeout of 2 at 60 updates
				// per second ends after about 120 focused updates.
				Timeout -= (Single)gameTime.ElapsedGameTime.TotalSeconds;
				if (Timeout <= 0) {
					if (OnTimeout != null) { OnTimeout(); }
					Leave();
					return;
				}
			}

			PlayerIndex? pi;
			PlayerIndex pit;
			if (Grab != null) { pi = Grab; } else { pi = Controller; }
			Boolean leave = false;
			// Every listed key is checked without breaking, so when several are new in the same
			// frame the last one in the array is recorded.
			foreach (Keys k in LeaveKeys) {
				if (im.IsNewKeyPress(k)) {
					key = k;
					leave = true;
				}
			}
			foreach (Buttons b in LeaveButtons) {
				// pi can be null here, and it is passed to the press check as is.
				if (im.IsNewButtonPress(b, pi, out pit)) {
					button = b;
					leave = true;
				}
			}
			if (leave) {
				if ((am != null) && (Dink   != null)) {
					am.PlayUI(Dink);
				}
				Leave();
				return;
			}
		}
		public override void Draw(GameTime gameTime) {
			base.Draw(gameTime);
			Viewport vp = GraphicsDevice.Viewport;
			DrawHelper.FadeBackground(DrawHelper.ToRectangle(vp), batch, BackgroundFade, TransitionPosition);
			if (Message != null) {
				Vector2 fontsize  = font.MeasureString(Message);
				Vector2 screensize = new Vector2(vp.Width, vp.Height);
				Vector2 center     = (screensize - fontsize) / 2;
				// With a 200x40 message and the default 32x16 padding, the box is 264x72 and
				// starts 32 pixels left of and 16 above the text's top-left corner.
				Rectangle box = new Rectangle((Int32)center.X - Padding.X, (Int32)center.Y - Padding.Y, (Int32)fontsize.X + Padding.X * 2, (Int32)fontsize.Y + Padding.Y * 2);
				batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM);
					// Both colours use TransitionPosition as alpha, so the box and text fade with
					// the screen transition.
					batch.Draw(gradientTexture, box, new Color(BoxColor, TransitionPosition));
					batch.DrawString(font, Message, center, new Color(TextColor, TransitionPosition));
				batch.End();
			} else if (imageTexture != null) {
				Vector2 off = new Vector2(imageTexture.Width / 2, imageTexture.Height / 2);
				Vector2 center = new Vector2(vp.Width / 2, vp.Height / 2);
				batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM);
					// With the origin at the image's centre and TransitionPosition as the scale,
					// the image grows or shrinks around the screen centre during the transition.
					batch.Draw(imageTexture, center, null, new Color(1, 1, 1, TransitionPosition), 0, off, TransitionPosition, SpriteEffects.None, 0);
				batch.End();
			}
		}
	}
}

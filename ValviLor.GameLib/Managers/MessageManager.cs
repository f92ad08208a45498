namespace ValviLor.GameLib.Managers {
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using ValviLor.GameLib.Config;
	/// <summary>
	/// Simple notification display component.
	/// </summary>
	public class MessageManager : DrawableGameComponent, IMessageDisplay {
		/// <summary>
		/// Time taken for the message to fade in.
		/// </summary>
		private static readonly TimeSpan fadeInTime = TimeSpan.FromSeconds(0.25d);
		/// <summary>
		/// Maximum length of time a message will show for.
		/// </summary>
		private static readonly TimeSpan showTime = TimeSpan.FromSeconds(5d);
		/// <summary>
		/// Time taken for the message to completely fade away before being removed.
		/// </summary>
		private static readonly TimeSpan fadeOutTime = TimeSpan.FromSeconds(0.5d);
		/// <summary>
		/// Renders the text onscreen.
		/// </summary>
		private SpriteBatch spriteBatch;
		private SpriteFont font;
		/// <summary>
		/// List of messages sent to the screen.
		/// </summary>
		private List<NotificationMessage> messages;
		/// <summary>
		/// Object used to lock threads during slow processes.
		/// </summary>
		private object syncObject;
		/// <summary>
		/// Gets or sets the name of the font used for displaying messages.
		/// </summary>
		public string FontName { get; set; }
		/// <summary>
		/// Primary drawing color for the text.
		/// </summary>
		public Color ForegroundColor { get; set; }
		/// <summary>
		/// Secondary drawing color for the text, used to create an outline and background.
		/// </summary>
		public Color BackgroundColor { get; set; }
		/// <summary>
		/// Sets the screen position where messages begin (right side of text).
		/// </summary>
		public Vector2? Position { get; set; }

		public MessageManager(Game game) :	base(game) {
			this.messages = new List<NotificationMessage>();
			this.syncObject = new object();
			game.Components.Remove(this);
			this.UpdateOrder = this.DrawOrder = 1000;
			this.FontName = UIFontName.Message;
			this.ForegroundColor = Color.White;
			this.BackgroundColor = Color.Black;
			game.Services.TryAddService<IMessageDisplay>(this);
			game.Services.TryAddService<MessageManager>(this);
		}
		/// <summary>
		/// Cleanup.
		/// </summary>
		protected override void UnloadContent() {
			base.UnloadContent();
			this.Game.Services.RemoveService(typeof(IMessageDisplay), this);
			this.Game.Services.RemoveService(typeof(MessageManager), this);
			this.Game.Components.Remove(this);
			this.spriteBatch.Dispose();
		}
		/// <summary>
		/// Load resources.
		/// </summary>
		protected override void LoadContent() {
			this.spriteBatch = new SpriteBatch(this.GraphicsDevice);
			// FontName is read only here, so changing it later has no effect until content is
			// reloaded.
			this.font = this.Game.Content.Load<SpriteFont>(this.FontName);
		}
		/// <summary>
		/// Allow the message strings to shuffle, and to get rid of old messages.
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime) {
			base.Update(gameTime);
			lock(this.syncObject) {
				float target = 0f;
				for(int i = 0; i < this.messages.Count; ) {
					NotificationMessage message = this.messages[i];
					// Each frame closes part of the gap to the target slot, capped at all of it so
					// a long frame cannot overshoot. At 60 frames per second the step is 1/30 of
					// the remaining distance.
					float difference = target - message.Position;
					float distance = (float)gameTime.ElapsedGameTime.TotalSeconds * 2;
					message.Position += difference * Math.Min(distance, 1f);
					message.Age += gameTime.ElapsedGameTime;
					// Messages live for showTime plus fadeOutTime, 5.5 seconds, and are then
					// removed. i is not advanced on removal because the next message shifts into
					// slot i.
					if(message.Age < MessageManager.showTime + MessageManager.fadeOutTime) {
						i++;
						// Only messages still in their show phase reserve a slot, one per line, so
						// the messages below slide up while one fades out.
						if(message.Age < MessageManager.showTime) {
							target++;
							string text = message.Text;
							for(int c = 0; c < text.Length; c++) {
								if(text[c] == '\n') {
									target++;
								}
							}
						}
					}
					else {
						this.messages.RemoveAt(i);
					}
				}
			}
		}
		/// <summary>
		/// Draw the messages.
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Draw(GameTime gameTime) {
			base.Draw(gameTime);
			lock(this.syncObject) {
				if(messages.Count == 0) {
					return;
				}
				// Start far right for better distribution in multiple-video setups.
				Vector2 messagePos = new Vector2(this.GraphicsDevice.Viewport.Width - 100, 0);
				if(this.Position != null) {
					messagePos = this.Position.Value;
				}
				this.spriteBatch.Begin();
				foreach(NotificationMessage message in messages) {
					byte alpha = 255;
					if(message.Age < MessageManager.fadeInTime) {
						// Alpha rises linearly over fadeInTime. At an age of 0.1 seconds it is 255
						// * 0.1 / 0.25 = 102.
						alpha = (byte)((double)255 * message.Age.TotalSeconds / MessageManager.fadeInTime.TotalSeconds);
					} else if(message.Age > MessageManager.showTime) {
						// Alpha falls from 255 to 0 over fadeOutTime. At an age of 5.25 seconds,
						// diff is 0.25 and alpha is 127.
						TimeSpan diff = MessageManager.showTime + MessageManager.fadeOutTime - message.Age;
						alpha = (byte)((double)255 * diff.TotalSeconds / MessageManager.fadeOutTime.TotalSeconds);
					}
					// The 0.75 factor matches the draw scale, so slots are spaced by one scaled
					// line.
					messagePos.Y = 80 + message.Position * this.font.LineSpacing * 0.75f;
					Vector2 dimensions = this.font.MeasureString(message.Text);
					// Using the full width as the origin right-aligns the text at messagePos. When
					// Position is set, half the width centres it instead.
					dimensions.Y = 0;
					if(this.Position != null) {
						dimensions.X = dimensions.X / 2f;
					}
					// The one-pixel offset shadow is drawn first so the foreground text sits on
					// top.
					this.spriteBatch.DrawString(this.font, message.Text, messagePos + Vector2.One, new Color(this.BackgroundColor, alpha), 0f, dimensions, 0.75f, SpriteEffects.None, 0f);
					this.spriteBatch.DrawString(this.font, message.Text, messagePos, new Color(this.ForegroundColor, alpha), 0f, dimensions, 0.75f, SpriteEffects.None, 0f);
				}
				this.spriteBatch.End();
			}
		}

		/// <summary>
		/// Add a message to the notify display.
		/// </summary>
		/// <param name="message">The text to display. May contain formatting string.</param>
		/// <param name="parameters">The parameters within the formatting string.</param>
		public void ShowMessage(string message, params object[] parameters) {
			message = string.Format(message, parameters);
			if(this.syncObject == null) {
				this.syncObject = new object();
			}
			lock(this.syncObject) {
				// A new message starts below every current line, fading ones included, and Update
				// slides it up. For example, two messages where one contains a newline give
				// position 3.
				int position = this.messages.Count;
				foreach(NotificationMessage id in this.messages) {
					string idText = id.Text;
					for(int c = 0; c < idText.Length; c++) {
						if(idText[c] == '\n') {
							position++;
						}
					}
				}
				NotificationMessage note = new NotificationMessage(message, position);
				this.messages.Add(note);
			}
		}
		/// <summary>
		/// Internal representation of a Notification Message.
		/// </summary>
		private class NotificationMessage {
			public string Text;
			public float Position;
			public TimeSpan Age;
			public NotificationMessage(string text, float position) {
				this.Text = text;
				this.Position = position;
				this.Age = TimeSpan.Zero;
			}
		}
	}
}

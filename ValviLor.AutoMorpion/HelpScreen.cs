/*
 * Shows a paged help screen of pictures with explaining text. The constructor builds a fixed array
 * of pages, LoadContent loads each page's picture plus the fonts and button images through a
 * private ContentManager, and UnloadContent disposes that manager. Update moves the page index on
 * left, right or accept input, and Draw cross-fades from the page just left to the current one,
 * scaled by the screen's own transition. A starting index of -1 is a request that LoadContent
 * turns into the first controls page, so LoadContent has to run before any Draw.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ValviLor.GameLib;
using ValviLor.GameLib.Config;
#endregion

namespace ValviLor.AutoMorpion
{
	/// <summary>
	/// Help screen paging through pictures with their explaining text
	/// </summary>
	class HelpScreen : UIScreen
	{
		#region HelpPage
		/// <summary>
		/// Because HelpPage is a struct, LoadContent stores each texture through Page[idx]; writing
		/// to a copy would leave the array entry without its texture.
		/// </summary>
		private struct HelpPage
		{
			public string Title { get; set; }
			public string Text { get; set; }
			public string Image { get; set; }
			public Texture2D texture;

			public HelpPage(string title, string text, string image)
				: this()
			{
				Title = title;
				Text = text;
				// The image name becomes a content path under the "Content" root, so "EmptyGrid"
				// is loaded as "Helps/EmptyGrid".
				Image = "Helps/" + image;
			}

		}
		#endregion

		#region member
		HelpPage[] Page;
		int PageInx;		// current page
		/// <summary>
		/// A value of -1 means there is no earlier page to fade out, and Draw then forces CrossFade
		/// to 1.
		/// </summary>
		int PrevInx;		// last page
		/// <summary>
		/// This is the current page's weight from 0 to 1. It is reset to 0 on each page change and
		/// grows by 1.5 per second in Draw, so a fade lasts about two thirds of a second.
		/// </summary>
		float CrossFade;	// transition level
		#endregion

		#region private instances
		ContentManager cm;
		SpriteBatch batch;

		SpriteFont titleFont;			// title font
		SpriteFont textFont;			// text font
		/// <summary>
		/// The title safe area is read once in LoadContent, and all text, buttons and the picture
		/// are placed relative to it.
		/// </summary>
		Rectangle tsa;					// title safe area pixels
		Texture2D more;					// image arrow right
		Texture2D less;					// image arrow left
		Texture2D leave;				// action - leave
		#endregion

		#region constructors
		/// <summary>
		/// Sets the menu screen's animation durations.
		/// </summary>
		public HelpScreen(Game game, bool firstpage)
			: base(game)
		{
			TransitionOnTime = 1.0f;
			TransitionOffTime = 1.0f;

			// content manager for the help pictures and fonts
			cm = new ContentManager(game.Services, "Content");

			// Array order is the paging order; two pages share the HelpRules05 text but show
			// different pictures.
			Page = new HelpPage[] {
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules01,"EmptyGrid"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules02,"InitialCross"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules03,"SelectSpot1"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules04,"DrawLine1"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules05,"SelectSpot2"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules05,"DrawLine2"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules06,"SelectSpot3"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules07,"DrawLine3"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules08,"Overlap"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules09,"Completed1"),
				new HelpPage(Texts.HelpRulesTitle,Texts.HelpRules10,"Completed2"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant01,"SelectVariant"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant02,"DrawLine3"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant03,"TouchOK"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant04,"Overlap"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant05,"Completed1"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant06,"T4B"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant07,"T4"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant08,"TouchNO"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant09,"TouchUN"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant10,"D4"),
				new HelpPage(Texts.HelpVariantTitle,Texts.HelpVariant11,"GameStats"),
				new HelpPage(Texts.HelpControlsTitle,Texts.HelpControls1,"HelpControls"),
				new HelpPage(Texts.HelpControlsTitle,Texts.HelpControls2,"LegalHint"),
				new HelpPage(Texts.HelpControlsTitle,Texts.HelpControls3,"Choice1"),
				new HelpPage(Texts.HelpControlsTitle,Texts.HelpControls4,"Choice2"),
				new HelpPage(Texts.HelpCreditsTitle,Texts.HelpCredits1,"Credits")
			};

			// start with welcome page
			if (firstpage) PageInx = 0; else PageInx = -1;
			PrevInx = -1;
		}
		#endregion

		/// <summary>
		/// Load graphics content for the game.
		/// </summary>
		protected override void LoadContent()
		{
			base.LoadContent();

			for (int idx = 0; idx < Page.Length; idx++)
			{
				// A texture is loaded only while the entry has none yet.
				if (Page[idx].texture == null)
					Page[idx].texture = cm.Load<Texture2D>(Page[idx].Image);

				// This resolves the -1 start to the first page titled with the controls title,
				// which is index 22 with the list above.
				if ((PageInx == -1) && (Page[idx].Title == Texts.HelpControlsTitle))
					PageInx = idx;
			}

			titleFont = cm.Load<SpriteFont>(UIFontName.MenuTitle);
			textFont = cm.Load<SpriteFont>(UIFontName.MenuEntry);

			tsa = DrawHelper.GetTitleSafeArea(GraphicsDevice);

			batch = new SpriteBatch(GraphicsDevice);
			more = cm.Load<Texture2D>("Helps/More");
			less = cm.Load<Texture2D>("Helps/Less");
			leave = cm.Load<Texture2D>("Helps/LeaveHelp");
		}

		/// <summary>
		/// Unload graphics content used by the game.
		/// </summary>
		protected override void UnloadContent()
		{
			base.UnloadContent();

			// Disposing the manager unloads every texture and font loaded through it.
			cm.Dispose();
		}

		#region update
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// While focus is elsewhere, input is ignored and the page never changes.
			if (Focus != BollFocus.Mine) return;

			// select left/right/cancel
			if ((Input == UIInput.Right) || (Input == UIInput.Accept))
			{
				// At the last page, Right and Accept do nothing; paging does not wrap.
				if (PageInx < Page.Length - 1)
				{
					Sounds.PlayRight();
					// PrevInx is stored before the index moves, so Draw can fade out the page just
					// left.
					PrevInx = PageInx;
					PageInx++;
					CrossFade = 0f;
				}
			}
			if (Input == UIInput.Left)
			{
				if (0 < PageInx)
				{
					Sounds.PlayLeft();
					PrevInx = PageInx;
					PageInx--;
					CrossFade = 0f;
				}
			}
			// Back and Cancel leave from any page, after the two paging checks have run in the
			// same frame.
			if ((Input == UIInput.Back) || (Input == UIInput.Cancel))
			{
				Sounds.PlayCancel();
				Leave();
			}
		}
		#endregion

		#region graphic presentation
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			// action - positive amount changed overtime 
			CrossFade += (float)gameTime.ElapsedGameTime.TotalSeconds * 1.5f;
			// Clamping holds the fade at 1 once it is complete; at 60 frames per second each frame
			// adds 0.025, so 1 is reached after 40 frames.
			CrossFade = MathHelper.Clamp(CrossFade, 0, 1);
			if (PrevInx == -1) CrossFade = 1.0f;

			// fade the screen behind
			DrawHelper.FadeBackground(
				DrawHelper.ToRectangle(Game.GraphicsDevice.Viewport),
					batch, new Color(1f, 1f, 1f, 0.7f), TransitionPosition);

			// With CrossFade 0.4 and TransitionPosition 1, the current page draws at 0.4 and the
			// previous page at 0.6; once the fade reaches 1, only the current page is drawn.
			DrawPage(PageInx, CrossFade * TransitionPosition);
			if (CrossFade != 1.0f)
				DrawPage(PrevInx, (1-CrossFade) * TransitionPosition);
		}
		/// <summary>
		/// draw a page with lerped transition position
		/// </summary>
		/// <param name="PageInx">page number</param>
		/// <param name="TransitionPosition">lerp position 0..1</param>
		private void DrawPage(int PageInx, float TransitionPosition)
		{
			// the two colors used for 2 font sizes with lerp
			Color Primary = new Color(Config.ColorPrimary,TransitionPosition);
			// Alpha comes from the parameter, which hides the screen's TransitionPosition property
			// inside this method.
			Color Secondary = new Color(Config.ColorSecondary,TransitionPosition);
			Color tint = new Color(Color.White,TransitionPosition);
			float scale = 1.0f;

			// Batch the text and the picture
			batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM);

			// Draw guide text
			Vector2 position = new Vector2(tsa.Center.X, tsa.Top + titleFont.LineSpacing/2f*scale);
			// Half the measured size is used as the origin, which centres the string horizontally
			// on the safe area's centre.
			Vector2 origin = titleFont.MeasureString(Page[PageInx].Title) / 2;
			batch.DrawString(titleFont, Page[PageInx].Title, position,
							Primary, 0, origin, scale, SpriteEffects.None, 0);

			position.Y += (titleFont.LineSpacing*1.1f)*scale;
			origin = textFont.MeasureString(Page[PageInx].Text) / 2;
			batch.DrawString(textFont, Page[PageInx].Text, position,
							Secondary, 0, origin, scale, SpriteEffects.None, 0);

			// work out dimensions of the image		
			position.Y += (textFont.LineSpacing/1)*scale;
			// The picture band ends 0.7 of the leave button's height above the safe-area bottom,
			// which leaves room for the buttons drawn there at half scale.
			float bot = tsa.Bottom - leave.Height * scale * 0.7f;
			// Every picture is scaled by the factor that fits page 0's texture height into the
			// free band, less 5%; a 300-pixel band and a 400-pixel texture give 300/400*0.95 =
			// 0.7125.
			float imageScale = ((bot - position.Y) / Page[0].texture.Height) * 0.95f;
			// The picture is centred midway between the end of the text and the bottom of the
			// band.
			Vector2 piccenter = new Vector2(tsa.Center.X, (position.Y + bot) / 2);
			
			// Navgation and action buttons
			if (0 < PageInx)
				batch.Draw(less, new Vector2(tsa.Left, tsa.Bottom), null, tint,
						0f, new Vector2(0, less.Height), scale*0.5f, SpriteEffects.None, 0f);
			// The arrows appear only where Update would allow a move in that direction.
			if (PageInx < Page.Length - 1)
				batch.Draw(more, new Vector2(tsa.Right, tsa.Bottom), null, tint,
						0f, new Vector2(more.Width, more.Height), scale*0.5f, SpriteEffects.None, 0f);
			// The leave button is always drawn, centred on the bottom edge through an origin at
			// the middle of its bottom.
			batch.Draw(leave, new Vector2(tsa.Center.X, tsa.Bottom), null, tint,
						0f, new Vector2(leave.Width/2f, leave.Height), scale*0.5f, SpriteEffects.None, 0f);

			// Draw image in center, transition is handled by crossfading
			batch.Draw(Page[PageInx].texture,
						piccenter,
						null, tint,
						0, new Vector2(Page[PageInx].texture.Width/2, Page[PageInx].texture.Height/2),
						imageScale, SpriteEffects.None, 0f);

			// Done!
			batch.End();
		}
		#endregion
	}
}

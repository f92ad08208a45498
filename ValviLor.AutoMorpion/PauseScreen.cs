/*
 * Pause menu with Resume, Save Game, Help, Options and Quit to Main Menu entries, whose handlers
 * push further screens onto Game.Components. The first time Update runs with a nonzero transition
 * position, it fetches the HighScore service, then loads, updates and saves scores. A new personal
 * best or high score plays a sound and shows a timed message. Until the service is found, Draw
 * overlays a centred notice box.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviLor.GameLib;
using Microsoft.Xna.Framework.Audio;
using ValviLor.GameLib.Managers;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace ValviLor.AutoMorpion
{
	class PauseScreen : SingularScreen
	{
		#region Construdtion and Loading

		/// <summary>
		/// The "paused by" notation appears only when a controller is known; pi takes priority over
		/// the base screen's Controller. Its third entry begins with the marker assigned just
		/// below.
		/// </summary>
		public PauseScreen(Game game, PlayerIndex? pi ) : base( game )
		{
			Title = GameLibText.PausedTitle;
			TransitionMinimum = 0.5f;
			if( pi != null || Controller != null )
			{
				string pn = GameHelper.ControllerName(pi ?? (PlayerIndex)Controller);
				Notation = new string[] { " ", String.Format(GameLibText.PausedBy, pn), "Image:UIImages/BResume" };
				NotationImageMarker = "Image:";
			}
			AddMME_Resume( );
			// Clears storage cancels, then queues storage prompts around the save screen. DoSave
			// takes a snapshot from PlayHost.PlaySave and writes it for controller p. A successful
			// save moves the menu selection back to the first entry.
			AddMME_SaveGame( ( g, p ) =>
			{
				GuideManager gm = GameHelper.GetService<GuideManager>( g.Services );
				gm.ClearStorageCancels( );
				Game.Components.Add( new GuideManager.StorageScreen( Game, null,
						GameLibText.PromptHighScoreStorage ) );
				Game.Components.Add( new StandardSaveScreen( g )
				{
					DoSave = ( gg, sss ) =>
					{
						PlayHost ph = GameHelper.GetService<PlayHost>( gg.Services );
						PlayHost.SaveStruct save = ph.PlaySave( );
						sss.Success = LoadSave.SaveGame( gg, p, save );
						if ( sss.Success ) selectedEntry = 0;
					}
				} );
				Game.Components.Add( new GuideManager.StorageScreen( Game, p,
						GameLibText.PromptSaveGameStorage ) );
				// In trial mode a purchase screen is queued as well.
				if( Guide.IsTrialMode ) Game.Components.Add( new StandardPurchaseScreen( Game ) );
			} );
			AddMME_Help( ( g, p ) => Game.Components.Add( new HelpScreen( g, false ) ) );
			// Options also queues the high-score storage prompt.
			AddMME_Options( ( g, p ) =>
			{
				Game.Components.Add( new OptionsScreen( g ) );
				Game.Components.Add( new GuideManager.StorageScreen( g, null,
						GameLibText.PromptHighScoreStorage ) );
			} );
			AddMME_QuitToMainMenu( null, ( g, p ) => MainMenu.LoadMainMenu( g ) );
		}

		/// <summary>
		/// Loaded in LoadContent and played through the AudioManager in Update.
		/// </summary>
		SoundEffect hsSound, pbSound;      /* sounds */
		AudioManager am;

		protected override void LoadContent( )
		{
			base.LoadContent( );

			hsSound = Game.Content.Load<SoundEffect>( "SoundEffects/GAMEWIN" );
			pbSound = Game.Content.Load<SoundEffect>( "SoundEffects/WEN" );

			am = GameHelper.GetService<AudioManager>( Game.Services );
		}
		#endregion

		/// <summary>
		/// Null until the HighScore service is found, so it also marks the scores as already
		/// processed: load, update and save run once per pause screen.
		/// </summary>
		HighScore hs = null;

		public override void Update( GameTime gameTime )
		{
			base.Update( gameTime );
			UpdateDisconnection( 0 );

			// Skipped while TransitionPosition is exactly 0. If the service is missing, hs stays
			// null and this is tried again on the next frame.
			if( hs == null && TransitionPosition != 0 )
			{
				hs = GameHelper.GetService<HighScore>( Game.Services );
				if( hs != null )
				{
					hs.Load( );
					HighScore.NewHighScore nhs = hs.Update( );
					hs.Save( );
					if( nhs == HighScore.NewHighScore.PersonalBest )
					{
						SoundEffectInstance noise = am.PlayFX( pbSound );
						MessageScreen ns = new MessageScreen( Game )
						{
							Message = Texts.NewPersonalBest,
							TextColor = Color.Lerp( GameLib.Config.UIColor.Secondary, Color.White, 0.7f ),
							Timeout = 6.5f
						};
						// Stops the sound when the message leaves, if it is still playing and not
						// disposed, so it does not outlast the message.
						ns.OnLeave += ( ) =>
						{
							if( !noise.IsDisposed && noise.State == SoundState.Playing ) noise.Stop( );
						};
						Game.Components.Add( ns );
					}
					if( nhs == HighScore.NewHighScore.HighScore )
					{
						SoundEffectInstance noise = am.PlayFX( hsSound );
						MessageScreen ns = new MessageScreen( Game )
						{
							Message = Texts.NewHighScore,
							TextColor = Color.Lerp( GameLib.Config.UIColor.Primary, Color.White, 0.7f ),
							Timeout = 13.5f
						};
						ns.OnLeave += ( ) =>
						{
							if( !noise.IsDisposed && noise.State == SoundState.Playing ) noise.Stop( );
						};
						Game.Components.Add( ns );
					}
				}
			}
		}

		public override void Draw( GameTime gameTime )
		{
			base.Draw( gameTime );

			// The notice shows only while the HighScore service has not been found.
			if( hs == null )
			{
				Viewport vp = GraphicsDevice.Viewport;
				SpriteFont sf = Game.Content.Load<SpriteFont>( GameLib.Config.UIFontName.ErrorMsg );
				// A new SpriteBatch is created and disposed on every frame this box is drawn.
				SpriteBatch sb = new SpriteBatch( GraphicsDevice );
				Texture2D gradient = Game.Content.Load<Texture2D>( "UtilityImages/Gradient" );
				Vector2 ssf = sf.MeasureString( Texts.PauseHighScores );
				Vector2 fs = new Vector2( vp.Width, vp.Height );
				// Centres the text. A 1280×720 viewport with 200×40 text gives pos (540,340), and
				// the margins make the fill rectangle (508,324,264,72).
				Vector2 pos = ( fs - ssf ) / 2;
				Point margin = new Point( 32, 16 );
				Rectangle fill = new Rectangle( (int)pos.X - margin.X, (int)pos.Y - margin.Y, (int)ssf.X + margin.X * 2, (int)ssf.Y + margin.Y * 2 );
				sb.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM );
				sb.Draw( gradient, fill, Color.White );
				sb.DrawString( sf, Texts.PauseHighScores, pos, Color.White );
				sb.End( );
				sb.Dispose( );
			}
		}

		/// <summary>
		/// Adds nothing to the base Leave.
		/// </summary>
		public override void Leave( )
		{
			base.Leave( );
		}
	}
}

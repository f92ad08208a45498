/*
 * Drives one player's play view of a grid board whose game state lives in the PlayHost service.
 * Update counts up the initial-cross animation, turns this screen's controller's new button
 * presses into Input, and slides the view so the target cell stays inside the title-safe area.
 * Draw sets Alpha from the transition position and paints every layer through one deferred
 * SpriteBatch, in call order: grid lines, initial crosses, finished moves with faces, target,
 * legal-move hints, fire preview and HUD. The screen registers itself as a service when built.
 * UnloadContent removes that service, the sign-out handler and the controller-disconnect hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

using SSR = SpriteSheetRuntime;

namespace ValviLor.AutoMorpion {
	public class PlayScreen : GameLib.StackableScreen 
	{
		/// <summary>
		/// UpdateInput casts Focus straight to this enum. The cast converts by underlying number,
		/// so the first members must line up by position with the focus values it can receive.
		/// </summary>
		internal enum MInput {
			NotMe,
			Disposed,
			Disconnected,
			Idle,
			Up, 
			Down, 
			Left, 
			Right, 
			Fire,
			Undo,
			Pause,
			Hint,
			Debug,
		};

		#region Fields

		/// <summary>
		/// Rewritten on every Update: either the passed-on focus state, Idle, or the single action
		/// from this frame's new button press.
		/// </summary>
		internal MInput Input;
		PlayHost host;
		SpriteBatch batch;
		SpriteFont font;
		GameLib.Managers.AudioManager am;

		/// <summary>
		/// Last seconds value and move count turned into HUD text, so the strings are rebuilt only
		/// when these change.
		/// </summary>
		int prevSeconds = -1;
		int prevScore = -1;

		SpriteFont HudFont;

		Random random;
		EventHandler<SignedOutEventArgs> signedOut;
		
		Texture2D GameOverScreen;
		SSR.SpriteSheet FaceSheet;

		// Offset of the current real grid back to its original origin
		Point GridOffs;
		/// <summary>
		/// Board cell drawn at the middle of the viewport. UpdateScroll shifts it one cell at a
		/// time as the target nears an edge.
		/// </summary>
		Point Center;
		/// <summary>
		/// True while the target cell lies outside the title-safe area. UpdateInput reports Idle
		/// during that time, so presses are dropped until the view catches up.
		/// </summary>
		bool AmScrolling;

		/// <summary>
		/// Seconds with no legal moves left; reset to zero whenever a move becomes available.
		/// </summary>
		float HudNoMovesTime;
		/// <summary>
		/// Seconds since the input state left Initial; drives the HUD fade-in.
		/// </summary>
		float HudFadeOnTime;

		/// <summary>
		/// How many initial-score cells DrawInitialMoves shows. It grows by one per interval, and
		/// the loop there caps it.
		/// </summary>
		int InitialMovesAnimCount;
		float InitialMovesAnimNextTime;
		Texture2D InitialMovesImage;
		bool InitialMovesAnimSoundPlaying;

		Texture2D TargetImage;
		Texture2D LegalImage;
		Texture2D ScoreImage;

		/// <summary>
		/// Countdown before DrawThisLegalAim starts cycling through the target's legal moves.
		/// </summary>
		float TwinkleDelay;
		int TwinkleCount;

		/// <summary>
		/// Per-cell index into FaceSheet and per-cell countdown, in draw calls, before that cell
		/// picks a new face.
		/// </summary>
		int[,] FaceWhich;
		int[,] FaceDelay;

		float Alpha;
		/// <summary>
		/// Floor for Alpha, so the board stays faintly visible even at the far end of a transition.
		/// </summary>
		readonly float MinAlpha = 0.08f;

		bool isRunningSlowly;
		
		#endregion

		#region Construction

		public PlayScreen(Game game) : base(game) 
		{
			// Registered so other components can fetch this screen; UnloadContent removes the same
			// entry.
			game.Services.AddService(typeof(PlayScreen), this);
			Alpha = 1;
			TransitionOnTime = 0.8f;
			TransitionOffTime = 1;
		}

		public override void Initialize() 
		{
			base.Initialize();

			// If the screen owner signs out, restart the screen	
			SignedInGamer.SignedOut += signedOut = (sender, e) => {			
				// Only the sign-out of the gamer on this screen's controller ends play. The
				// handler is kept in signedOut so UnloadContent can unsubscribe that exact
				// delegate.
				if(e.Gamer.PlayerIndex == Controller.Value) {
					GameLib.Managers.GuideManager.QuitAbruptly(Game, g => {
						MainMenu.LoadMainMenu(g);
						return true; }); }
				};
		}

		protected override void LoadContent() {
			base.LoadContent();

			font = Game.Content.Load<SpriteFont>(GameLib.Config.UIFontName.Message);
			batch = new SpriteBatch(Game.GraphicsDevice);
			host = GameLib.GameHelper.GetService<PlayHost>(Game.Services);

			Center = new Point(105, 105);
			GridOffs = new Point();
			
			InitialMovesImage = Game.Content.Load<Texture2D>("Textures/InitialCross");	
			TargetImage = Game.Content.Load<Texture2D>("Textures/Target");
			LegalImage = Game.Content.Load<Texture2D>("Textures/Legal");
			ScoreImage = Game.Content.Load<Texture2D>("Textures/Score");

			HudFont = Game.Content.Load<SpriteFont>("HudFont");
			GameOverScreen = Game.Content.Load<Texture2D>("Textures/GameOverScreen");

			FaceSheet = Game.Content.Load<SSR.SpriteSheet>("Textures/FacePics/FaceSheet");
			am = GameLib.GameHelper.GetService<GameLib.Managers.AudioManager>(Game.Services);

			// Both arrays start at zero. Each cell therefore shows face 0 on its first draw and
			// picks a random face on the next.
			FaceWhich = new int[PlayHost.BoardSize, PlayHost.BoardSize];
			FaceDelay = new int[PlayHost.BoardSize, PlayHost.BoardSize];

			random = GameLib.GameHelper.GetService<Random>(Game.Services);


			// Hooks the disconnect manager only after content and services are in place.
			ConfigCDM();
		}

		protected override void UnloadContent() {
			base.UnloadContent();

			Game.Components.Remove(this);
			GameLib.GameHelper.RemoveService(Game.Services, typeof(PlayScreen), this);
			SignedInGamer.SignedOut -= signedOut;

			DisableCDM();
		}

		#endregion

		#region Control Disconnect Manager

		/// <summary>
		/// Turns on the shared disconnect manager, watches this screen's controller and routes its
		/// events to OnCDM. DisableCDM undoes all three.
		/// </summary>
		private void ConfigCDM() 
		{
			GameLib.Managers.ControllerDisconnectManager CDM = 
				GameLib.GameHelper.GetService<GameLib.Managers.ControllerDisconnectManager>(Game.Services);
			CDM.Enabled = true;
			CDM.SetWatch(Controller.Value, true);
			CDM.OnControllerDisconnected += OnCDM;
		}

		/// <summary>
		/// Reconnections are ignored. A disconnect stacks a ControllerDisconnectScreen bound to
		/// that player, with a sound and empty leave/close handlers.
		/// </summary>
		void OnCDM(object sender, GameLib.Managers.ControllerDisconnectManager.ControllerDisconnectEventArgs e)
		{
			if(!e.connected) {
				GameLib.ControllerDisconnectScreen dcs 
				  = new GameLib.ControllerDisconnectScreen(Game);
				dcs.Grab = e.playerIndex;
				dcs.Dink = Game.Content.Load<SoundEffect>(@"Sounds/FireUndo");
				dcs.OnLeavePress += (key, button) => { };
				dcs.OnClose += () => { };

				Game.Components.Add(dcs);
				}
		}

		private void DisableCDM()
		{
			GameLib.Managers.ControllerDisconnectManager CDM = 
				GameLib.GameHelper.GetService<GameLib.Managers.ControllerDisconnectManager>(Game.Services);
			if(CDM != null) {
				CDM.Enabled = false;
				CDM.OnControllerDisconnected -= OnCDM;
				}
	
		}

		#endregion

		#region Update

		/// <summary>
		/// Order matters. The initial animation advances first, input is read next, and scrolling
		/// comes last, so AmScrolling as set here gates the next frame's input. base.Update runs
		/// inside UpdateInput.
		/// </summary>
		public override void Update(GameTime gameTime) {
			isRunningSlowly = gameTime.IsRunningSlowly;
			
			UpdateInitialMoves(gameTime);
			UpdateInput(gameTime);
			UpdateScroll(gameTime);
			}

		/// <summary>
		/// The first new press in the listed order wins, so only one action is reported per frame.
		/// D-pad is checked before the thumbstick. Back and Start both map to Pause.
		/// </summary>
		public void UpdateInput(GameTime gameTime) {
			// Yield to any focusing screens that might be transitioning on or off
			base.Update(gameTime);

			// If not focusing this screen, pass the focus state on as the input
			if(Focus != BollFocus.Mine) {
				Input = (MInput)Focus;
				return;
				}
			Input = MInput.Idle;
			// Input stays Idle until the scroll brings the target back into the safe area.
			if(AmScrolling) return;
		
			// Look for input
			PlayerIndex playerIndex;			
			if(im.IsNewButtonPress(Buttons.DPadLeft, Controller, out playerIndex))
				Input = MInput.Left;
			else if(im.IsNewButtonPress(Buttons.DPadRight, Controller, out playerIndex))
				Input = MInput.Right;
			else if(im.IsNewButtonPress(Buttons.DPadUp, Controller, out playerIndex))
				Input = MInput.Up;
			else if(im.IsNewButtonPress(Buttons.DPadDown, Controller, out playerIndex)) 
				Input = MInput.Down;
			else if(im.IsNewButtonPress(Buttons.LeftThumbstickLeft, Controller, out playerIndex)) 
				Input = MInput.Left;
			else if(im.IsNewButtonPress(Buttons.LeftThumbstickRight, Controller, out playerIndex)) 
				Input = MInput.Right;
			else if(im.IsNewButtonPress(Buttons.LeftThumbstickUp, Controller, out playerIndex)) 
				Input = MInput.Up;
			else if(im.IsNewButtonPress(Buttons.LeftThumbstickDown, Controller, out playerIndex)) 
				Input = MInput.Down;
			else if(im.IsNewButtonPress(Buttons.A, Controller, out playerIndex))
				Input = MInput.Fire;
			else if(im.IsNewButtonPress(Buttons.B, Controller, out playerIndex))
				Input = MInput.Undo;
			else if(im.IsNewButtonPress(Buttons.Back, Controller, out playerIndex))
				Input = MInput.Pause;
			else if(im.IsNewButtonPress(Buttons.Start, Controller, out playerIndex))
				Input = MInput.Pause;
			else if(im.IsNewButtonPress(Buttons.Y, Controller, out playerIndex))
				Input = MInput.Hint;
			else if(im.IsNewButtonPress(Buttons.LeftStick, Controller, out playerIndex))
				Input = MInput.Debug;
			}

		/// <summary>
		/// Move is the target's pixel position. Trigger is the safe area shrunk by three cells on
		/// each side. When the target is outside Safe, GridOffs decays toward zero three pixels per
		/// frame instead of one. Move minus GridOffs is where the target lands once the offset
		/// settles. If that is past Trigger, Center moves one cell and GridOffs changes by one
		/// CellSpacing in the matching sign, so CellLocation returns the same pixels this frame.
		/// Example with a spacing of 40: Center.X-- and GridOffs.X -40 cancel, then the grid slides
		/// back over 40 frames at one pixel each.
		/// </summary>
		private void UpdateScroll(GameTime gameTime) 
		{
			// Position center of grid and find new offset
			Point Move = CellLocation(host.Target.X, host.Target.Y);
			Rectangle Safe = GameLib.DrawHelper.GetTitleSafeArea(GraphicsDevice);
			Rectangle Trigger = Safe;
			Trigger.Inflate(-Config.CellSpacing * 3, -Config.CellSpacing * 3);
			int moveF = 1;

			// Scroll faster if new target is offscreen
			AmScrolling = Move.X < Safe.X || Safe.Right < Move.X
				|| Move.Y < Safe.Y || Safe.Bottom < Move.Y;
			if(AmScrolling) moveF = 3;
			
			if(GridOffs.X < 0) GridOffs.X += moveF;
			if(GridOffs.Y < 0) GridOffs.Y += moveF;
			if (0 < GridOffs.X) GridOffs.X -= moveF;
			if (0 < GridOffs.Y) GridOffs.Y -= moveF;
			
			Move.X -= GridOffs.X;
			Move.Y -= GridOffs.Y;

			if(Move.X < Trigger.X) {
				Center.X--;
				GridOffs.X -= Config.CellSpacing;
				}
			if(Move.Y < Trigger.Y) {
				Center.Y--; 
				GridOffs.Y -= Config.CellSpacing; 
				}
			if(Trigger.X + Trigger.Width < Move.X) { 
				Center.X++; 
				GridOffs.X += Config.CellSpacing; 
				}
			if(Trigger.Y + Trigger.Height < Move.Y) { 
				Center.Y++; 
				GridOffs.Y += Config.CellSpacing;
				}
			}

		/// <summary>
		/// Outside the Initial state with fewer than two crosses shown, the count jumps to the full
		/// total and neither the animation nor the cue plays. Otherwise the cue starts once and the
		/// count rises each time the timer passes zero. The timer starts at 0, so the first cross
		/// appears on the first frame.
		/// </summary>
		void UpdateInitialMoves(GameTime gameTime) 
		{
			if(host.GetInputState() != PlayHost.InputState.Initial && InitialMovesAnimCount < 2) {
				InitialMovesAnimCount = host.InitialMoveTotalCount;
				return;
				}

			if(!InitialMovesAnimSoundPlaying) {
				am.PlayCue("InitialBoard");
				InitialMovesAnimSoundPlaying = true;
				}

			InitialMovesAnimNextTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			if(InitialMovesAnimNextTime < 0) {
				InitialMovesAnimNextTime += Config.TimeInitialMovesAnimInterval;
				InitialMovesAnimCount ++;
				}
			}

		#endregion

		#region Draw

		public override void Draw(GameTime gameTime) 
		{
			base.Draw(gameTime);

			// Every layer multiplies its colour alpha by this value, so the whole board fades with
			// the screen transition.
			Alpha = MathHelper.Clamp(TransitionPosition, MinAlpha, 1);

			// Deferred sorting draws sprites in call order, so the call order below is the paint
			// order.
			batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, GameLib.DrawHelper.SSM);

			DrawLines(gameTime);
			DrawInitialMoves(gameTime);
			DrawFinishedMoves(gameTime);
			DrawTarget(gameTime);
			DrawAllLegal(gameTime);
			DrawThisLegalAim(gameTime);
			DrawThisLegalFire(gameTime);
			DrawHud(gameTime);

			batch.End();
			}

		public void ScreenSnap(GameTime gameTime, string FileName)
		{
			}

		#endregion

		#region Util Draw

		/// <summary>
		/// Cell to pixel: the offset from Center is scaled by CellSpacing, moved up-left half a
		/// cell, centred on the viewport and shifted by GridOffs. Example with spacing 40 on a
		/// 1280x720 viewport, Center (105,105), GridOffs 0: cell (106,105) gives (40-20+640,
		/// 0-20+360) = (660, 340). Grid lines pass through these points.
		/// </summary>
		Point CellLocation(int X, int Y) 
		{
			Point Where = new Point(X - Center.X, Y - Center.Y);
			Where.X *= Config.CellSpacing;
			Where.Y *= Config.CellSpacing;
			Where.X -= Config.CellSpacing / 2;
			Where.Y -= Config.CellSpacing / 2;
			Where.X += GraphicsDevice.Viewport.Width / 2;
			Where.Y += GraphicsDevice.Viewport.Height / 2;
			Where.X += GridOffs.X;
			Where.Y += GridOffs.Y;
			return Where;
			}

		/// <summary>
		/// Square two-thirds of a cell wide, centred on the CellLocation point. With spacing 40,
		/// integer division gives a left edge at -13 and a width of 26.
		/// </summary>
		Rectangle CellSquare(int X, int Y) {
			Point Corner = CellLocation(X, Y);
			return new Rectangle(
				Corner.X - Config.CellSpacing / 3, 
				Corner.Y - Config.CellSpacing / 3, 
				Config.CellSpacing * 2 / 3, 
				Config.CellSpacing * 2 / 3);
			}

		/// <summary>
		/// Draws 2-pixel lines through cell points from three cells before the visible area to
		/// several cells past it. Each line is stretched six cells beyond the viewport, so the
		/// edges stay covered while GridOffs slides.
		/// </summary>
		void DrawLines(GameTime gameTime) 
		{
			Color Color = Config.ColorLines;
		
			int GridWidth = Game.GraphicsDevice.Viewport.Width / Config.CellSpacing;
			int GridHeight = Game.GraphicsDevice.Viewport.Height / Config.CellSpacing;
			int GridLeft = Center.X - GridWidth / 2;
			int GridTop = Center.Y - GridHeight / 2;

			for(int X = GridLeft - 3; X < GridLeft + GridWidth + 6; X ++) {
				Point Where = CellLocation(X, GridTop - 3);
				GameLib.DrawHelper.DrawRectangle(Where, 2, Game.GraphicsDevice.Viewport.Height + Config.CellSpacing * 6, Color, batch);
				}

			for(int Y = GridTop - 3; Y < GridTop + GridHeight + 6; Y ++) {
				Point Where = CellLocation(GridLeft - 3, Y);
				GameLib.DrawHelper.DrawRectangle(Where, Game.GraphicsDevice.Viewport.Width + Config.CellSpacing * 6, 2, Color, batch);
				}
			}

		/// <summary>
		/// Scans columns outer and rows inner. It draws only the first InitialMovesAnimCount
		/// initial-score cells, so crosses appear column by column.
		/// </summary>
		void DrawInitialMoves(GameTime gameTime) 
		{
			Color Color = Config.ColorInitialMove;
			
			for(int left = 0, X = 0; 
				X < PlayHost.BoardSize && left < InitialMovesAnimCount; X++) {
				for(int Y = 0; Y < PlayHost.BoardSize && left < InitialMovesAnimCount; Y++) {
					if(host.Board[X, Y].Score == PlayHost.InitialScore) {
						Rectangle Size = CellSquare(X, Y);
						batch.Draw(InitialMovesImage, Size, null, new Color(Color, Alpha), 0, Vector2.Zero, SpriteEffects.None, 0.9f);
						left ++;
						}
					}
				}
			}

		/// <summary>
		/// Only while aiming. Pulse swings between 0 and 1 with a period of 2π seconds, blending
		/// the good or bad pair depending on whether the target cell has any legal move.
		/// </summary>
		void DrawTarget(GameTime gameTime) {
			if(host.GetInputState() != PlayHost.InputState.Aim) return;
			Color Color;
			float Pulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds)/2 + 0.5f;
			if(0 < host.TargetLegalMoveCount) {
				Color = Color.Lerp(Config.ColorTargetGood1, Config.ColorTargetGood2, Pulse);
				}
			else {
				Color = Color.Lerp(Config.ColorTargetBad1, Config.ColorTargetBad2, Pulse);
				}
			Color = new Color(Color, Alpha);
			Rectangle Size = CellSquare(host.Target.X, host.Target.Y);

			batch.Draw(TargetImage, Size, Color);
			}

		/// <summary>
		/// Shows every legal move only while the player aims at a cell without one, and only after
		/// idling. Fade = clamp(t/10 - 2) stays 0 for 20 s, reaches 0.5 at 25 s and 1 at 30 s.
		/// </summary>
		void DrawAllLegal(GameTime gameTime) {
			float SinceLastInput;
			if(host.GetInputState(out SinceLastInput) != PlayHost.InputState.Aim) return;
			if(0 < host.TargetLegalMoveCount) return;
		
			float Fade = MathHelper.Clamp(SinceLastInput / 10f - 2f, 0, 1);
			Fade *= Alpha;

			Color Color = new Color(Config.ColorLegal, Fade);
			foreach(PlayHost.Move M in host.Legal) {
				Rectangle Corners = CellSquare(M.X, M.Y);
				batch.Draw(LegalImage, Corners, Color);
				}
			}

		/// <summary>
		/// Cycles through the legal moves through the target cell. Outside Aim the delay is reset
		/// to TwinkleTime. While aiming it counts down, and a long idle clears it. In the Debug
		/// state there is no wait and SinceLastInput is 0, so the first move is shown.
		/// </summary>
		void DrawThisLegalAim(GameTime gameTime)
		{
			if(host.TargetLegalMoveCount == 0) return;

			float SinceLastInput;
			if(host.GetInputState() != PlayHost.InputState.Debug) {
				if(host.GetInputState(out SinceLastInput) != PlayHost.InputState.Aim) {
					TwinkleDelay = Config.TwinkleTime; // skip waittime 
					return;
					}

				TwinkleDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if(Config.TwinkleTime < SinceLastInput)	// reset waittime after long idle
					TwinkleDelay = 0;
				if(0 < TwinkleDelay) return; // still waiting
				}
			else {
				SinceLastInput = 0;
				}

			TwinkleCount = host.TargetLegalMoveCount;
			// The step number times 101, mod count+1, scrambles the order, and the extra slot
			// equal to count draws nothing. Example with 2 moves: steps 0,1,2,3 give 0, 2 (blank),
			// 1, 0.
			int Twinkle = ((int)(SinceLastInput / Config.TwinkleSpeed) * 101) % (1 + host.TargetLegalMoveCount);

				// all direction options
			if(Twinkle < host.TargetLegalMoveCount) { 
				// Counts only the moves at the target and keeps the one at position Twinkle.
				int left = 0;
				PlayHost.Move M = new PlayHost.Move();
				foreach(PlayHost.Move L in host.Legal) {
					if(!L.At(host.Target)) continue;
					if(left++ == Twinkle) M = L;
					}
				DrawOneMove(gameTime, M, LegalImage, new Color(Config.ColorLegal, Alpha));
				}
			}

		/// <summary>
		/// In the Fire state, previews the move host.TargetLegalMove with the score image.
		/// </summary>
		void DrawThisLegalFire(GameTime gameTime)
		{
			float SinceLastInput;
			if(host.GetInputState(out SinceLastInput) != PlayHost.InputState.Fire) return;
			if(host.TargetLegalMoveCount == 0) return;
			DrawOneMove(gameTime, host.TargetLegalMove, ScoreImage, new Color(Config.ColorFire, Alpha));
			}

		void DrawFinishedMoves(GameTime gameTime) {
			// Draw the in-between lines first so all the faces are drawn on top
			foreach(PlayHost.Move M in host.Moves) 
				DrawOneMove(gameTime, M, null, new Color(Config.ColorScore, Alpha));
			// Draw the faces on top of the already laid in-between lines
			foreach(PlayHost.Move M in host.Moves)
				DrawOneFace(gameTime, M, new Color(Color.White, Alpha));
			}

		void DrawHud(GameTime gameTime) {
			// fade hud once movement starts
			if(host.GetInputState() != PlayHost.InputState.Initial)
				HudFadeOnTime += (float)gameTime.ElapsedGameTime.TotalSeconds; 

			// fade screen if no more moves
			if(host.Legal.Count == 0) 
				HudNoMovesTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
			else
				HudNoMovesTime = 0;

			// fade in from no-screen
			float HudFade = MathHelper.Clamp(HudFadeOnTime / 10 - 1f, 0, 1);
			// fade in from hudfade
			float ScreenFade = MathHelper.Clamp(HudNoMovesTime / 3 - 0.2f, 0, 1);

			// HudFade = clamp(t/10 - 1) hides score and time for 10 s after play starts and
			// reaches full at 20 s. ScreenFade = clamp(t/3 - 0.2) starts after 0.6 s without moves
			// and is full at 3.6 s.
			Color HudColor = new Color(Config.ColorHud, HudFade * Alpha);
			Color ScreenColor = new Color(Config.ColorHud, ScreenFade * Alpha);

			Rectangle Safe = GameLib.DrawHelper.GetTitleSafeArea(GraphicsDevice);

			// Update string
			if(score == null || prevScore != host.Moves.Count) {
				score = GameLib.GameLibText.Score + ": " + host.Moves.Count.ToString();
				prevScore = host.Moves.Count;
				}
				
			// Splits whole seconds into h:mm:ss. For example, 3725 gives hour 1, minute 2, left 5,
			// so "1:02:05". Hours are not padded.
			int left = (int)host.SecondsGameTime;
			int hour = left / (60 * 60);
			left %= 60 * 60;
			int minute = left / 60;
			left %= 60;
			if(time == null || left != prevSeconds) {
				time = Texts.ElapsedTime + ": " 
					+ hour + ":" 
					+ String.Format("{0,2:00}", minute) + ":" 
					+ String.Format("{0,2:00}", left);
				prevSeconds = left;
				}

			Vector2 ScoreDrawPos = Vector2.Zero;
			Vector2 TimeDrawPos = HudFont.MeasureString(time);
			// Measures the string, then anchors it to the bottom-right corner of the safe area.
			TimeDrawPos.X = Safe.Right - TimeDrawPos.X;
			TimeDrawPos.Y = Safe.Bottom - TimeDrawPos.Y;

			// Draw backing for no-move screen
			if(0 < ScreenFade) { 
				GameLib.DrawHelper.DrawRectangle(
					GameLib.DrawHelper.ToRectangle(GraphicsDevice.Viewport), 
					new Color(Color.White, ScreenFade * 0.75f), batch);
				}

			// Draw text rectangles
			batch.DrawString(HudFont, score, new Vector2(Safe.Left, Safe.Top), HudColor);
			batch.DrawString(HudFont, time, TimeDrawPos, HudColor);

			// Draw game over screen
			if(0 < HudNoMovesTime) {
				// Drawn as soon as no-move time starts, but ScreenFade keeps it invisible for the
				// first 0.6 s.
				batch.Draw(GameOverScreen, GameLib.DrawHelper.GetTitleSafeArea(GraphicsDevice), new Color(Color.White, ScreenFade*Alpha));
				}			
			}

		/// <summary>
		/// Offset is this cell's position along the scoring line. Back is the line's first cell and
		/// Over lies VariantDistance steps from Back. Example: M at (10,5), direction (1,0), Offset
		/// 1, distance 4 gives Back (9,5) and Over (13,5). A null Image draws only the 4-pixel
		/// line.
		/// </summary>
		void DrawOneMove(GameTime gameTime, PlayHost.Move M, Texture2D Image, Color Color) {
			int deltaX, deltaY;
			PlayHost.DirectionOffsets(M.Direction, out deltaX, out deltaY);
			Point Back = new Point(M.X - M.Offset * deltaX, M.Y - M.Offset * deltaY);
			Point Over = new Point(M.X + (host.VariantDistance - M.Offset) * deltaX, M.Y + (host.VariantDistance - M.Offset) * deltaY);

			GameLib.DrawHelper.DrawLine(CellLocation(Back.X, Back.Y), CellLocation(Over.X, Over.Y), 4, Color, batch);
			if(Image != null) batch.Draw(Image, CellSquare(M.X, M.Y), Color);
			}

		void DrawOneFace(GameTime gameTime, PlayHost.Move M, Color alpha) {
			batch.Draw(
				FaceSheet.Texture, 
				CellSquare(M.X, M.Y),
				FaceSheet.SourceRectangle(FaceWhich[M.X, M.Y]), 
				alpha);

			// The post-decrement compares the old value, so a countdown of 0 still draws once
			// more. After that, a new face and a wait of 60 to 599 draws are picked, since the
			// upper bound of Random.Next is excluded.
			if( (FaceDelay[M.X, M.Y]--) < 0) {
				FaceDelay[M.X, M.Y] = random.Next(60, 600);
				FaceWhich[M.X, M.Y] = random.Next(FaceSheet.Count);
				}
			}
		#endregion

		#region Gamer Guide stuff

		/// <summary>
		/// Looks up the gamertag for this screen's controller through the GuideManager service.
		/// </summary>
		public string GetGamertag() {
			GameLib.Managers.GuideManager GuideManager =
				GameLib.GameHelper.GetService<GameLib.Managers.GuideManager>(Game.Services);
			return GuideManager.Gamertag(Controller.Value);
			}

		#endregion

		#region Text stuff
		/// <summary>
		/// Cached HUD strings, rebuilt in DrawHud only when the score or the seconds change.
		/// </summary>
		string score;
		string time;
		#endregion
		}
	}

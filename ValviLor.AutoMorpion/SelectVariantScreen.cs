/*
 * Lets the player pick one of four game variants from a 2×2 grid of icons and then starts play
 * with it. The gv and gvt arrays are parallel: selection indexes both, choosing the PlayHost
 * variant and the caption shown at the bottom, and Draw places indices 0 and 1 on the top row and
 * 2 and 3 on the bottom. Update handles the sign-in check and disconnection first, then cancel,
 * accept and arrow moves. Accept hands a TransitionScreen an action that replaces the backgrounds
 * and adds a PlayHost and PlayScreen for the chosen variant.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using ValviLor.GameLib;
using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;

namespace ValviLor.AutoMorpion
{
    public class SelectVariantScreen : UIScreen
    {
        Texture2D T4L;
        Texture2D T5L;
        Texture2D D4L;
        Texture2D D5L;

        PlayHost.GameVariant[] gv = new[]
        {
            PlayHost.GameVariant.T4,
            PlayHost.GameVariant.T5,
            PlayHost.GameVariant.D4,
            PlayHost.GameVariant.D5,
        };

        string[] gvt = new[]
        {
            Texts.SelectVariantT4,
            Texts.SelectVariantT5,
            Texts.SelectVariantD4,
            Texts.SelectVariantD5,
        };

        Rectangle tsa;
        SpriteBatch batch;

        SpriteFont fontTitle;
        SpriteFont fontNote;
        Color colorTitle;
        Color colorNote;
        Color colorSelect;

        AudioManager am;
        int selection;

        bool smallScreen;
        bool firstLoop;

        public SelectVariantScreen(Game game)
            : base(game)
        {
            // Starts on index 1, the T5 icon at top right.
            selection = 1;
            TransitionOnTime = 0.5f;
            TransitionOffTime = 1f;

            firstLoop = true;
            // Measured once here; when true, Draw halves the text scale.
            smallScreen = DrawHelper.SmallScreen(game.GraphicsDevice);
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            T4L = Game.Content.Load<Texture2D>("MenuImages/T4L");
            T5L = Game.Content.Load<Texture2D>("MenuImages/T5L");
            D4L = Game.Content.Load<Texture2D>("MenuImages/D4L");
            D5L = Game.Content.Load<Texture2D>("MenuImages/D5L");


            tsa = DrawHelper.GetTitleSafeArea(Game.GraphicsDevice);
            batch = new SpriteBatch(Game.GraphicsDevice);
            colorTitle = UIColor.Title;
            colorNote = UIColor.Primary;
            colorSelect = UIColor.Secondary;

            fontTitle = Game.Content.Load<SpriteFont>(UIFontName.MenuTitle);
            fontNote = Game.Content.Load<SpriteFont>(UIFontName.MenuEntry);

            am = GameHelper.GetService<AudioManager>(Game.Services);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The sign-in check runs only on the first update with focus; if a GuideManager exists
            // and the controller is not signed in, the screen leaves at once.
            if (firstLoop && this.Focus == BollFocus.Mine)
            {
                firstLoop = false;
                var gm = GameHelper.GetService<GuideManager>(Game.Services);
                if (gm != null)
                {
                    if (!gm.IsSignedIn(Controller.Value))
                    {
                        Leave();
                        return;
                    }
                }
            }

            // Losing the pad while shown leaves at once, skipping the input handling below.
            if (this.Focus == BollFocus.Disconnected && DrawAction == ScreenAction.Draw)
            {
                Sounds.PlayError();
                Leave();
                return;
            }

            if (Input == UIInput.Cancel || Input == UIInput.Back)
            {
                Sounds.PlayCancel();
                Leave();
            }

            if (Input == UIInput.Accept)
            {
                // The action's lambda captures this, so gv[selection] is read when the transition
                // runs the action, not when Accept is pressed; this screen does not leave here.
                var trans = new TransitionScreen(Game);
                trans.AddActions(
                    (Game g) =>
                    {
                        BackgroundScreen.CloseAll(g);
                        g.Components.Add(new PlayBackground(g));

                        var ph = new PlayHost(g, gv[selection]);
                        var play = new PlayScreen(g);

                        Game.Components.Add(ph);
                        Game.Components.Add(play);
                        return true;
                    }
                );
                Game.Components.Add(trans);
                Sounds.PlayAccept();
            }

            // Adding half the length moves between rows of the 2×2 grid: with four variants, 1
            // (top right) becomes 3 (bottom right) and 3 wraps back to 1, so Up and Down do the
            // same thing.
            if (Input == UIInput.Up || Input == UIInput.Down)
            {
                Sounds.PlayDown();
                selection = (selection + gv.Length / 2) % gv.Length;
            }

            if (Input == UIInput.Left)
            {
                Sounds.PlayLeft();
                // Adding Length − 1 instead of subtracting 1 keeps the value non-negative before
                // the modulo: from 0 it gives 3, wrapping to the last variant.
                selection = (selection + gv.Length - 1) % gv.Length;
            }

            if (Input == UIInput.Right)
            {
                Sounds.PlayRight();
                selection = (selection + 1) % gv.Length;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Deferred sorting draws in call order, which puts each selection frame beneath the
            // icon drawn after it.
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM);

            Vector2 pos;
            Vector2 origin;

            float scale = 1f;
            if (smallScreen) scale = 0.5f;


            origin = fontTitle.MeasureString(Texts.SelectVariant) / 2f;
            // The title is centred on pos by the half-size origin and lowered one scaled line from
            // the safe area's top; the caption below sits one unscaled line above the bottom.
            pos = new Vector2(tsa.Center.X, tsa.Top + fontTitle.LineSpacing * scale);
            // Colour alpha follows TransitionPosition, so the text fades with the screen
            // transition.
            batch.DrawString(fontTitle, Texts.SelectVariant, pos, new Color(colorTitle, TransitionPosition),
                             0f, origin, scale, SpriteEffects.None, 0f);

            origin = fontNote.MeasureString(gvt[selection]) / 2f;
            pos = new Vector2(tsa.Center.X, tsa.Bottom - fontNote.LineSpacing);
            batch.DrawString(fontNote, gvt[selection], pos, new Color(colorNote, TransitionPosition),
                             0f, origin, scale, SpriteEffects.None, 0f);

            var ss = DrawHelper.MakeSquare(tsa);
            DrawIcon(1, 2, T4L, selection == 0, ss);
            DrawIcon(6, 2, T5L, selection == 1, ss);
            DrawIcon(1, 5, D4L, selection == 2, ss);
            DrawIcon(6, 5, D5L, selection == 3, ss);

            batch.End();
        }

        void DrawIcon(int x, int y, Texture2D icon, bool sel, Rectangle sq)
        {
            // The square is cut into ninths: an icon at (x, y) starts x/9 and y/9 across it and is
            // 2/9 wide and high, so columns 1 and 6 and rows 2 and 5 leave three ninths between
            // icons. For example, a 450-pixel square puts x=1 at 50 and x=6 at 300, each 100
            // pixels wide.
            var pos = new Vector2(sq.X + sq.Width * x / 9f, sq.Y + sq.Height * y / 9f);
            var dest = new Rectangle((int)pos.X, (int)pos.Y, sq.Width * 2 / 9, sq.Height * 2 / 9);

            // For a 100-pixel slot, a selected icon gets a 130×130 frame reaching 15 pixels past
            // the slot, then the slot is restored so the icon fills it at full size; unselected
            // icons shrink by 10 on each side to 80×80.
            if (sel)
            {
                dest.Inflate(15, 15);
                DrawHelper.DrawRectangle(dest, new Color(colorSelect, TransitionPosition), batch);
                dest.Inflate(-15, -15);
            }
            else dest.Inflate(-10, -10);

            batch.Draw(icon, dest, null, new Color(Color.White, TransitionPosition),
                       0f, Vector2.Zero, SpriteEffects.None, 0f);
        }
    }
}

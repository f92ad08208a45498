using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using ValviLor.GameLib;
using ValviLor.GameLib.Config;

namespace ValviLor.AutoMorpion
{
    internal class StartScreen : ValviLor.GameLib.StartScreen
    {
        private Color
            FirstColor = Config.ColorPrimary,
            SecondColor = Config.ColorSecondary;
        private string
            GameTitle = Texts.GameName,
            AttCont = GameLibText.PlugInController;
        /// <summary>
        /// Transition is the fade level from 0 to 1; CycleS and CycleC each run from 0 to 1.
        /// </summary>
        private float
            FirstUpdate,
            Transition,
            CycleS,
            CycleC;
        private SpriteFont
            gtFont,
            acFont;
        private SpriteBatch batch;
        private Texture2D logo;

        /// <summary>
        /// Amount of delay before first animation
        /// </summary>
        public float InitialDelay { get; set; }

        public StartScreen(AutoMorpion game) : base(game)
        {
            BeforeSong = 1.0;
            AfterSong = 5;      // wait for background to stabilize ...
            MinDuration = 3;
            StartSoundName = "SoundEffects/EShimmer";
            InitialDelay = UITiming.InitialDelay;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            gtFont = cm.Load<SpriteFont>(UIFontName.GameTitle);
            acFont = cm.Load<SpriteFont>(UIFontName.Message);
            logo = Game.Content.Load<Texture2D>("UtilityImages/ValviLorLogoTM");
            batch = new SpriteBatch(GraphicsDevice);
        }

        public override void Update(GameTime gameTime)
        {
            // Seconds since the game started, which drive the color waves.
            float now = (float)gameTime.TotalGameTime.TotalSeconds;
            float interval = (float)gameTime.ElapsedGameTime.TotalSeconds;

            base.Update(gameTime);

            // Zero means unset, so only the first update's time is kept.
            if (FirstUpdate == 0)
                FirstUpdate = now;

            // Adding 1 and halving maps the sine's -1..1 to 0..1 over a period of about 6.28
            // seconds; CycleC runs a quarter period ahead.
            CycleS = (float)((Math.Sin(now / 1) + 1) / 2);
            CycleC = (float)((Math.Cos(now / 1) + 1) / 2);

            // Fading out reduces Transition by the frame time, so a full fade from 1 takes about
            // one second, for example 60 frames at 1/60 second each.
            if (AllDone && !Disconnected)
            {
                Transition -= interval;
                if (Transition < 0)
                    Transition = 0;

                // Returns at once, because the screen has been disposed.
                if (Transition == 0)
                {
                    this.Proceed();
                    Dispose();
                    return;
                }
            }
            else
            {
                // Fading in is just as fast, and Transition is capped at 1.
                Transition += interval;
                if (1 < Transition)
                    Transition = 1;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            DrawHelper.ToRectangle(Game.GraphicsDevice.Viewport);
            // Text is drawn at half size on small screens.
            float scale = DrawHelper.SmallScreen(Game.GraphicsDevice) ? 0.5f : 1;

            Rectangle safe = DrawHelper.GetTitleSafeArea(Game.GraphicsDevice);

            // Squared so that the logo keeps its shape when stretched over this area.
            safe = DrawHelper.MakeSquare(safe);

            batch.Begin(
                SpriteBlendMode.AlphaBlend,
                SpriteSortMode.Deferred,
                DrawHelper.SSM
                );

            // The logo stays faint and reaches at most 0.3 alpha.
            batch.Draw(logo, safe, new Color(1, 1, 1, 0.3f * Transition));

            Color fc = Color.Lerp(FirstColor, SecondColor, CycleS);
            // The blended color keeps its RGB values and takes Transition as its alpha.
            fc = new Color(fc, Transition);
            // Half the measured size as origin centers the text on the given point.
            Vector2 vs = gtFont.MeasureString(GameTitle) / 2;

            // CycleS/20 is at most 0.05, so the title swings between 1 and 1.05 times the base
            // scale.
            batch.DrawString(
                gtFont,
                GameTitle,
                new Vector2(safe.Center.X, safe.Center.Y),
                fc,
                0,
                vs,
                scale * (1 + CycleS/20),
                SpriteEffects.None,
                0
                );


            if (Disconnected)
            {
                fc = Color.Lerp(FirstColor, SecondColor, CycleC);
                fc = new Color(fc, Transition);
                // Half the width as origin centers the prompt, and Y = -10 draws it 10 pixels
                // below the top of the square at scale 1.
                vs = acFont.MeasureString(AttCont);
                vs.X = vs.X / 2;
                vs.Y = -10;

                batch.DrawString(
                    acFont,
                    AttCont,
                    new Vector2(safe.Center.X, safe.Y),
                    fc,
                    0,
                    vs,
                    scale * 1,
                    SpriteEffects.None,
                    0
                    );
            }

            // Drawn in fc, the title color, except when Disconnected; then it takes the prompt's
            // color.
            string copyright = StandardGameOptions.Copyright;

            vs = acFont.MeasureString(copyright) / 2;

            // Placed 1.2 title line spacings below the center, under the title.
            batch.DrawString(
                acFont,
                copyright,
                new Vector2(safe.Center.X, safe.Center.Y + (1.2f * gtFont.LineSpacing)),
                fc,
                0,
                vs,
                scale, SpriteEffects.None, 0
                );

            batch.End();
        }

        /// <summary>
        /// Time to go on to the main menu
        /// </summary>
        public void Proceed()
        {
            // The music is set before the screen disposes itself.
            am.MusicName = ManagerDefaults.BackgroundMusicName;
            Dispose();

            // The main menu is given a storage prompt for high scores and a purchase screen to
            // add.
            MainMenu.LoadMainMenu(
                Game,
                new IGameComponent[] {
                    new ValviLor.GameLib.Managers.GuideManager.StorageScreen(
                        Game, null, GameLibText.PromptHighScoreStorage),
                    new StandardPurchaseScreen(Game)
                    }
                );
        }
    }
}

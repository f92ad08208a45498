using System;
using System.Collections.Generic;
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
    /// <summary>
    /// Drifting grid behind the menus: the grid slides for a short random spell, then holds still
    /// for a longer random pause before picking a new direction.
    /// </summary>
    public class MenuBackground : BackgroundScreen
    {
        private Texture2D logo;
        private SpriteBatch batch;
        private SpriteFont font;
        private Random prng;
        private float ticks;
        private float delay;
        private Vector2 slide;
        private Vector2 offset;

        public MenuBackground(Game game)
            : base(game)
        {
            base.BackgroundMusicName = ManagerDefaults.BackgroundMusicName;
            base.BackgroundColor = Config.ColorBackground;
            // Registered as the BackgroundScreen service so it can be found by type; UnloadContent
            // removes this same registration.
            game.Services.AddService(typeof(BackgroundScreen), this);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            logo = Game.Content.Load<Texture2D>("UtilityImages/ValviLorLogo");
            font = Game.Content.Load<SpriteFont>(UIFontName.Message);
            batch = new SpriteBatch(this.Game.GraphicsDevice);
            this.prng = GameHelper.GetService <Random>(Game.Services);
        }

        //  Let's do some of the cleanup earlier, just so it doesn't clutter up
        //  the end of games ...
        protected override void UnloadContent()
        {
            base.UnloadContent();
            // Taking the component out here as well as the service keeps a stale background from
            // drawing or updating after unload.
            Game.Components.Remove(this);
            GameHelper.RemoveService(Game.Services, typeof(BackgroundScreen), this);
            batch.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float t = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // While the pause counts down the grid does not move at all; the slide timer only runs
            // once the pause reaches zero.
            if (0 < delay)
            {
                delay -= t;
                return;
            }

            ticks -= t;
            offset += slide * t;

            if (ticks < 0)
            {
                // New slide lasts 1 to 4 seconds at up to 150 pixels per second on each axis, then
                // the grid pauses for 5 to 14 seconds.
                ticks = (float)prng.NextDouble() * 3 + 1;
                slide.X = (float)prng.NextDouble() * 300 - 150;
                slide.Y = (float)prng.NextDouble() * 300 - 150;
                delay = (float)prng.NextDouble() * 9 + 5;
            }

            // Because the pattern repeats every CellSpacing, wrapping by whole cells is invisible
            // and keeps offset within two cells (±80 px at the default 40) so it never grows
            // without bound.
            while (offset.X < -(Config.CellSpacing * 2))
                offset.X += Config.CellSpacing;
            while (offset.Y < -(Config.CellSpacing * 2))
                offset.Y += Config.CellSpacing;

            while ((Config.CellSpacing * 2) < offset.X)
                offset.X -= Config.CellSpacing;
            while ((Config.CellSpacing * 2) < offset.Y)
                offset.Y -= Config.CellSpacing;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            //      Asside; back when they used to make black and white TVs,
            //  there was this thing they called an image orthicon.  It was
            //  (it may still be) an rf transmission.  A specially modified
            //  transmitter transmits a simple kind of video pattern.  It is
            //  searching for objects in range on which it gets a return
            //  signal.  Then it opens up for a video tranmission.  I only
            //  know that they looked neat while they were adjusting the 
            //  parameters of the pattern.  I suppose it is similar to what
            //  submarines use for sonar.

            //      Anyway, that type of pattern is what I have tried to reproduce
            //  in this background screen

            Viewport vp = Game.GraphicsDevice.Viewport;
            Color linecolor = Config.ColorLines;

            batch.Begin(
                SpriteBlendMode.AlphaBlend,
                SpriteSortMode.Deferred,
                DrawHelper.SSM
                );

            // Lines start 100 px off screen and run 100 px past the far edge, so shifting by up to
            // two cells (80 px) never uncovers a bare strip.
            for (int x = -100; x < Game.GraphicsDevice.Viewport.Width + 100; x += Config.CellSpacing)
            {
                DrawHelper.DrawRectangle((new Rectangle(x + (int)offset.X, -100, 2, vp.Height + 200)), linecolor, batch);
            }

            for (int y = -100; y < Game.GraphicsDevice.Viewport.Height + 100; y += Config.CellSpacing)
            {
                DrawHelper.DrawRectangle((new Rectangle(-100, y + (int)offset.Y, vp.Width + 200, 2)), linecolor, batch);
            }

            batch.End();
        }
    }
}

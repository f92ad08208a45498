using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValviLor.GameLib.Config;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Draws a setting of 0 to SliderUnits as a bar in SliderArea, fading with TransitionPosition.
    /// </summary>
    public class Slider : DrawableGameComponent
    {
        SpriteBatch batch;
        int sliderSetting;

        /// <summary>
        /// The batch may still be null here; the slider then makes its own in LoadContent.
        /// </summary>
        public Slider(Game game, SpriteBatch batch)
            : base(game)
        {
            this.batch = batch;
            SliderUnits = 10;
        }

        public Rectangle SliderArea { get; set; }

        public int SliderUnits { get; set; }

        public float TransitionPosition { get; set; }

        /// <summary>
        /// Kept within 0 to SliderUnits, so stepping past either end has no effect.
        /// </summary>
        public int SliderSetting
        {
            get { return sliderSetting; }
            set { sliderSetting = Math.Max(0, Math.Min(SliderUnits, value)); }
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            if (batch == null)
                batch = new SpriteBatch(GraphicsDevice);
            DrawHelper.LoadTextures(Game.Content);
        }

        /// <summary>
        /// A disposed slider also leaves the game's components, so it is drawn no more.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Game.Components.Remove(this);
            base.Dispose(disposing);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM);
            DrawHelper.DrawProgressBar(SliderArea, new Color(UIColor.Primary, TransitionPosition),
                new Color(UIColor.Unselected, TransitionPosition * 0.5f), (float)SliderSetting / SliderUnits, batch);
            batch.End();
        }
    }
}

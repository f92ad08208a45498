#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace ValviLor.GameLib
{
    /// <summary>
    /// Static helpers sharing one set of utility textures; LoadTextures must run before any draw
    /// method, since only DrawBorder checks for missing textures.
    /// </summary>
    public static class DrawHelper
    {
        #region Declerations
        private static Texture2D corner;
        private static Texture2D border;
        private static Texture2D WhitePixel;
        private static Texture2D circle;
        private static Texture2D logo;
        #endregion

        /// <summary>
        /// Check phone screen resolutions and decide whether its a small
        /// or big screen phone
        /// </summary>
        /// <param name="GD">GraphicsDevice for access to viewports</param>
        /// <returns>true for small screens, false otherwise</returns>
        public static bool SmallScreen(GraphicsDevice GD)
        {
            // Either dimension below 1280x720 counts as small, so 1280x600 is small.
            return (GD.Viewport.Width < 1280 || GD.Viewport.Height < 720) ? true : false;
        }

        #region Draw Helpers
        /// <summary>
        /// Returns a Rectangle describing the safe area for the current TV.
        /// </summary>
        public static Rectangle GetTitleSafeArea(GraphicsDevice GraphicsDevice)
        {
            // Works from the back buffer size, not the current viewport, so split-screen callers
            // need an overload below.
            PresentationParameters PP = GraphicsDevice.PresentationParameters;
            Rectangle result = new Rectangle(0, 0, PP.BackBufferWidth, PP.BackBufferHeight);

            // Reduce the available area a bit, to allow for borders.
            int borderAreaWidth = (PP.BackBufferWidth + 9) / 10;
            // Adding 9 before dividing rounds the tenth up, so 1280 gives 129 and 720 gives 72.
            int borderAreaHeight = (PP.BackBufferHeight + 9) / 10;

            // Inflating by a negative amount trims that margin from every side, so 1280x720
            // becomes 1022x576 at (129,72).
            result.Inflate(-borderAreaWidth, -borderAreaHeight);

            return result;
        }

        /// <summary>
        /// Parameterized version of GetTitleSafeArea to work with arbitrary viewports
        /// </summary>
        /// <param name="GraphicsDevice">to get the backbuffer height/width only.</param>
        /// <param name="view">Viewport to apply safe area to</param>
        public static Rectangle GetTitleSafeArea(GraphicsDevice GraphicsDevice, Rectangle view)
        {
            // Intersect returns an empty rectangle when the view lies wholly outside the safe
            // area.
            return Rectangle.Intersect(view,GetTitleSafeArea(GraphicsDevice));
        }
        /// <summary>
        /// Parameterized version of GetTitleSafeArea to work with arbitrary viewports
        /// </summary>
        /// <param name="GraphicsDevice">to get the backbuffer height/width only.</param>
        /// <param name="view">Viewport to apply safe area to</param>
        public static Rectangle GetTitleSafeArea(GraphicsDevice GraphicsDevice, Viewport view)
        {
            return Rectangle.Intersect(new Rectangle(view.X, view.Y, view.Width, view.Height), GetTitleSafeArea(GraphicsDevice));
        }

        /// <summary>
        /// For some reason the current viewport which specifies a region the screen
        /// doesn't contain a method for converting it to a rectangle describing
        /// the same area.
        /// </summary>
        /// <param name="v">The Viewport itself (as an extension method)</param>
        /// <returns>A Rectangle describing the same region on screen</returns>
        public static Rectangle ToRectangle(this Viewport v)
        {
            return new Rectangle(v.X, v.Y, v.Width, v.Height);
        }

        /// <summary>
        /// Shrinks the longer side to match the shorter one and keeps the square centred; 100x60
        /// becomes 60x60 at X+20.
        /// </summary>
        public static Rectangle MakeSquare(this Rectangle r)
        {
            int diff = r.Width - r.Height;
            // make it the same shape (but make it fit)
            if (r.Height < r.Width)
            {
                // Integer division drops the odd pixel, so a diff of 5 shifts by 2 and the square
                // sits one pixel left of centre.
                r.X += diff / 2;
                r.Width -= diff;
                // if diff is odd we just skip a pixel
            }
            else
            {
                // Here diff is zero or negative, so the negations turn it into a positive shift
                // and shrink.
                r.Y += -diff / 2;
                r.Height -= -diff;
                // if diff is odd we just skip a pixel
            }
            return r;
        }

        public static Vector2 ClampTo(this Vector2 v, Rectangle r)
        {
            // Right and Bottom lie one past the last pixel, so a clamped point can land just
            // outside the rectangle's pixels.
            return new Vector2(MathHelper.Clamp(v.X, r.Left, r.Right), MathHelper.Clamp(v.Y, r.Top, r.Bottom));
        }


        /// <summary>
        /// Gets the middle of a viewport region
        /// </summary>
        /// <param name="vp">The viewport to get the center of</param>
        /// <returns>Vector2 with the center set as X and Y</returns>
        public static Vector2 Center(this Viewport vp)
        {
            // Relative to the viewport itself, ignoring X and Y; integer division floors odd
            // sizes, so 801 wide gives 400.
            return new Vector2(vp.Width / 2, vp.Height / 2);
        }


        

        /// <summary>
        /// Returns a float between 0 and 1 oscillating at a rate set by 'speed'
        /// </summary>
        /// <param name="gameTime">gameTime to determine how to do the maths</param>
        /// <param name="speed">rate of the oscillation</param>
        /// <returns>A float used to scale things to 'pulsate'</returns>
        public static float Pulsate(GameTime gameTime, float speed)
        {
            // sin is easiest to work with since its a function who's range is -1,1
            double time = gameTime.TotalGameTime.TotalSeconds * speed;
            // Shifting sin from [-1,1] up by 1 and halving gives [0,1]; doubling time makes one
            // cycle last pi/speed seconds, about 3.14 s at speed 1.
            float pulsate = ((float)Math.Sin(time * 2) + 1) / 2f;
            return pulsate;
        }

        /// <summary>
        /// Returns a float between 0 and 1 oscillating at the default rate
        /// </summary>
        /// <param name="gameTime">gameTime to determine how to do the maths</param>
        /// <returns>A float used to scale things to 'pulsate'</returns>
        public static float Pulsate(GameTime gameTime)
        {
            return Pulsate(gameTime, 1f);
        }
        #endregion

        #region Assets
        /// <summary>
        /// Loading only missing textures lets this run more than once without reloading; textures
        /// stay in static fields, tied to the first ContentManager given.
        /// </summary>
        public static void LoadTextures(ContentManager ContentManager)
        {
            // only load the textures that are supposed to load there
            // and haven't been loaded. it saves a bit of effort
            if (corner == null)
                corner = ContentManager.Load<Texture2D>("UtilityImages/Corner");
            if (border == null)
                border = ContentManager.Load<Texture2D>("UtilityImages/Border");
            if (WhitePixel == null)
                WhitePixel = ContentManager.Load<Texture2D>("UtilityImages/WhitePixel");
            if (circle == null)
                circle = ContentManager.Load<Texture2D>("UtilityImages/Circle");
            if (logo == null)
                logo = ContentManager.Load<Texture2D>("UtilityImages/ValviLorLogo");
        }

        public static void DrawBorder(SpriteBatch batch, Rectangle uiBounds, Color color)
        {
            // make sure that the loading is queued up after we load the xnb data
            if (corner == null || border == null)
            {
                // Only corner and border are checked; the other draw methods pass whatever texture
                // field they use straight to SpriteBatch.
                throw new InvalidOperationException("DrawBorder called before LoadBoarder");
            }
            Vector2 topL, bottomR, bottomL, topR;
            // really its just a scaled version of a square using 
            // mostly the corner icons:
            // BR,TR,TL,BL for now (all texture2ds anyway);
            topL = new Vector2(uiBounds.Left, uiBounds.Top);
            bottomR = new Vector2(uiBounds.Right, uiBounds.Bottom);
            bottomL = new Vector2(uiBounds.Left, uiBounds.Bottom);
            topR = new Vector2(uiBounds.Right, uiBounds.Top);
            // Must match the corner texture's size, or the straight edges will gap or overlap the
            // corners.
            int cornerSize = 20;
            // leftBorderRgn -> uibounds.Left,uibounds.Top
            Rectangle leftBorderRgn = new Rectangle(
                uiBounds.Left - 1,
                uiBounds.Top + cornerSize,
                3, uiBounds.Height - (cornerSize * 2)
                );
            // topBorderRgn -> uidbounds.x + cornersize, uibounds.y
            Rectangle topBorderRgn = new Rectangle(
                uiBounds.Left + cornerSize,
                uiBounds.Top + 2,
                3, uiBounds.Width - (cornerSize * 2)
                );

            // Each corner is drawn at its bounds point and rotated about its own top-left by a
            // further quarter turn, so one texture serves all four corners.
            batch.Draw(corner, topL, color); // we know it will only *really* cover rect(x-corder.width, y-corder.height, corder.width,corder.height)
            batch.Draw(corner, topR, null, color, MathHelper.PiOver2, Vector2.Zero, 1.0f, 0, 1f);
            batch.Draw(corner, bottomR, null, color, MathHelper.Pi, Vector2.Zero, 1.0f, 0, 1f);
            batch.Draw(corner, bottomL, null, color, MathHelper.Pi + MathHelper.PiOver2, Vector2.Zero, 1.0f, 0, 1f);

            // The left edge is a 3 pixel wide strip spanning the height between the corners.
            batch.Draw(border, leftBorderRgn, null, color, 0f, Vector2.Zero, 0, 1f);

            // Reuses the same strip, shifted to the right edge.
            leftBorderRgn.X = uiBounds.Right-2;
            batch.Draw(border, leftBorderRgn, null, color, 0f, Vector2.Zero, 0, 1f);

            // Rotating by minus a quarter turn lays the 3 by (Width - 2*cornerSize) strip flat, so
            // its height becomes the run along the top edge.
            batch.Draw(border, topBorderRgn, null, color, -MathHelper.PiOver2, Vector2.Zero, 0, 1f);

            topBorderRgn.Y = uiBounds.Bottom+1;
            batch.Draw(border, topBorderRgn, null, color, -MathHelper.PiOver2, Vector2.Zero, 0, 1f);
        }
        

        public static void DrawProgressBar(Rectangle region, Color fgColor, Color bgColor, float progress, SpriteBatch batch)
        {
            batch.Draw(WhitePixel, region, bgColor);
            // Only the width is scaled; progress outside 0..1 is not clamped, so 1.5 draws past
            // the background.
            region.Width = (int)(region.Width * progress);
            batch.Draw(WhitePixel, region, fgColor);
        }


        public static void DrawRectangle(Rectangle region, Color color, SpriteBatch batch)
        {
            batch.Draw(WhitePixel, region, color);
        }

        public static void DrawRectangle(Point topLeft, int width, int height, Color color, SpriteBatch batch)
        {
            batch.Draw(WhitePixel, new Rectangle(topLeft.X, topLeft.Y, width, height), color);
        }


        public static void DrawLine(Point start, Point end, int width, Color color, SpriteBatch batch)
        {
            Point diff;
            diff.X = end.X - start.X;
            diff.Y = end.Y - start.Y;
            // The pixel is stretched to the line's length and thickness, then rotated about the
            // start point, so thickness grows to one side of the line.
            float angle = (float)Math.Atan2(diff.Y, diff.X);
            // The length is truncated to whole pixels, so a 3-4-5 diagonal gives exactly 5 but
            // most lengths lose their fraction.
            double length = Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y);
            batch.Draw(WhitePixel, new Rectangle(start.X, start.Y, (int)length, width),
                null, color, angle, new Vector2(0, 0),
                SpriteEffects.None, 0);
        }

        public static void DrawCircle(Rectangle region, Color color, SpriteBatch batch)
        {
            batch.Draw(circle, region, color);
        }
        public static void DrawLogo(Rectangle region, Color color, SpriteBatch batch)
        {
            batch.Draw(logo, region, color);
        }
        /// <summary>
        /// Shared by every FadeBackground call; SaveState keeps device state from leaking into the
        /// caller's rendering.
        /// </summary>
        public static SaveStateMode SSM = SaveStateMode.SaveState;
        public static void FadeBackground(Rectangle region, SpriteBatch batch, Color BackgroundFade, float TransitionPosition)
        {
            // Opens and closes its own batch, so callers must not be inside Begin/End when calling
            // this.
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SSM);
            // Alpha runs from zero at TransitionPosition 0 to the full BackgroundFade alpha at 1.
            batch.Draw(WhitePixel, region, Color.Lerp(new Color(BackgroundFade, 0f), BackgroundFade, TransitionPosition));
            batch.End();
        }
        #endregion
    }
}

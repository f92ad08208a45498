#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace ValviLor.GameLib
{
    /// <summary>
    /// Draws the X, Y and Z axes as coloured lines, each marked with its letter,
    /// using the PerspectiveCamera service for view and projection.
    /// 
    /// Supported configuration options:
    /// 
    ///   Length       - Length of each axis line. Default is 1.
    ///   DrawNegative - If true, the negative half of each axis is drawn too. Default is true.
    ///   DrawColor    - If false, all lines are drawn white. Default is true.
    /// </summary>
    public class Axis : DrawableGameComponent
    {
        /// <summary>
        /// Length, DrawNegative and DrawColor are read only when the vertex buffer is built in
        /// LoadContent, so changing them later has no effect until content is reloaded.
        /// </summary>
        public bool DrawColor { get; set; }
        public bool DrawNegative { get; set; }

        public float Length { get; set; }
        public PerspectiveCamera camera { get; set; }
        #region Fields, Properties

        GraphicsDevice screen;
        VertexBuffer vb;
        int vbl;
        VertexDeclaration vdcl;
        BasicEffect effect;

        #endregion

        // Constructor/Creation
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">
        /// The owner Game instance.
        /// </param>
        public Axis(Game game)
            : base(game)
        {
            Length = 1;
            DrawNegative = true;
            DrawColor = true;
        }

        /// <summary>
        /// Initializes the component. Called once at construction time.
        /// Generally used to establish default values of class members.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Loads the graphical content required for display.
        /// Called one time before the first call to Draw, and after each module reset.
        /// </summary>
        protected override void LoadContent()
        {
            // The cast is unchecked against null; if no PerspectiveCamera service is registered,
            // camera stays null and Draw fails.
            this.camera = (PerspectiveCamera)Game.Services.GetService(typeof(PerspectiveCamera));
            this.screen = this.Game.GraphicsDevice;
            effect = new BasicEffect(screen);
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = true;
            
            vdcl = new VertexDeclaration(VertexPositionColor.VertexDeclaration.GetVertexElements());
            this.FillVertexBuffer();
            base.LoadContent();
        }

        /// <summary>
        /// Unloads all loaded graphical content.
        /// </summary>
        protected override void UnloadContent()
        {
            // If already done previously
            if (vb != null)
                vb.Dispose();
            vb = null;

            if (effect != null)
                effect.Dispose();
            effect = null;

            if (vdcl != null)
                vdcl.Dispose();
            vdcl = null;

            // The device reference is cleared here and set again in LoadContent.
            camera = null;
            this.screen = null;
            base.UnloadContent();
        }

        private void FillVertexBuffer()
        {
            // Capacity 30 covers the largest case of 28 vertices, so the list does not grow.
            List<VertexPositionColor> verts = new List<VertexPositionColor>(30);

            // Axis
            verts.Add(mkv(0, 0, 0, Color.White));
            verts.Add(mkv(Length, 0, 0, Color.Red));
            verts.Add(mkv(0, 0, 0, Color.White));
            verts.Add(mkv(0, Length, 0, Color.Green));
            verts.Add(mkv(0, 0, 0, Color.White));
            verts.Add(mkv(0, 0, Length, Color.Blue));
            // Each pair is one segment, so the negative half must stay six vertices long and end
            // on the origin vertex; an odd count would shift every later pair.
            if (DrawNegative)
            {
                verts.Add(mkv(-Length, 0, 0, Color.Red));
                verts.Add(mkv(0, 0, 0, Color.White));
                verts.Add(mkv(0, -Length, 0, Color.Green));
                verts.Add(mkv(0, 0, 0, Color.White));
                verts.Add(mkv(0, 0, -Length, Color.Blue));
                verts.Add(mkv(0, 0, 0, Color.White));
            }

            // Make x        (with an offset to keep the thickness)
            verts.Add(mkv(Length - 0.1f, 0.05f, 0, Color.Red));
            verts.Add(mkv(Length - 0.05f, 0.2f, 0, Color.Red));
            verts.Add(mkv(Length - 0.05f, 0.05f, 0, Color.Red));
            verts.Add(mkv(Length - 0.1f, 0.2f, 0, Color.Red));

            // Make y
            verts.Add(mkv(0.075f, Length - 0.125f, 0, Color.Green));
            verts.Add(mkv(0.075f, Length - 0.2f, 0, Color.Green));
            verts.Add(mkv(0.075f, Length - 0.125f, 0, Color.Green));
            verts.Add(mkv(0.1f, Length - 0.05f, 0, Color.Green));
            verts.Add(mkv(0.075f, Length - 0.125f, 0, Color.Green));
            verts.Add(mkv(0.05f, Length - 0.05f, 0, Color.Green));

            // Make z
            verts.Add(mkv(0, 0.05f, Length - 0.1f, Color.Blue));
            verts.Add(mkv(0, 0.05f, Length - 0.05f, Color.Blue));
            verts.Add(mkv(0, 0.05f, Length - 0.1f, Color.Blue));
            verts.Add(mkv(0, 0.2f, Length - 0.05f, Color.Blue));
            verts.Add(mkv(0, 0.2f, Length - 0.1f, Color.Blue));
            verts.Add(mkv(0, 0.2f, Length - 0.05f, Color.Blue));

            VertexPositionColor[] a = verts.ToArray();

            vbl = a.Length;

            // This runs on the array after it is built, so it whitens the letter marks and the
            // origin vertices as well as the axis lines.
            if (!DrawColor)
                for (int i = 0; i < vbl; ++i)
                    a[i].Color = Color.White;

            vb = new VertexBuffer(screen, typeof(VertexPositionColor), vbl, BufferUsage.WriteOnly);
            vb.SetData<VertexPositionColor>(a);
        }

        // shorter constructor
        private VertexPositionColor mkv(float x, float y, float z, Color c)
        {
            return new VertexPositionColor(new Vector3(x, y, z), c);
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        #endregion

        #region Method : Draw(gameTime)
        /// <summary>
        /// Allows the game component to draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            // The camera is fetched in LoadContent and not null-checked, so a PerspectiveCamera
            // service must be registered before content loads.
            effect.View = camera.View;
            effect.Projection = camera.Projection;
            effect.World = Matrix.Identity;

            // A SpriteBatch leaves its blend and depth states on the device (XNA 3.1's SaveState
            // put them back), so the lines set their own.
            screen.BlendState = BlendState.Opaque;
            screen.DepthStencilState = DepthStencilState.Default;
            screen.SetVertexBuffer(vb);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // LineList takes two vertices per line, so vbl / 2 is the line count; with
                // DrawNegative 28 vertices give 14 lines, without it 22 give 11.
                screen.DrawPrimitives(PrimitiveType.LineList, 0, vbl / 2);
            }

            base.Draw(gameTime);
        }
        #endregion
    }
}

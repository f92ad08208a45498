using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValviLor.GameLib {
	/// <summary>
	/// A skybox that can be draw.
	/// </summary>
	public class SkyBox : DrawableGameComponent {
		/// <summary>
		/// Cube is drawn centred on the camera each frame, so it never gets nearer or farther and
		/// reads as infinitely distant.
		/// </summary>
		protected GraphicsDevice screen;
		private PerspectiveCamera camera;

		/// <summary> Name of the cube map texture </summary>
		protected string textureName;
		/// <summary> Name of the effect containing the skybox shader </summary>
		protected string effectName;

		// Buffers to hold vertex data
		VertexBuffer     vb;
		VertexDeclaration vdcl;

		// The cube texture that will be drawn around us
		private TextureCube  texture;
		private Effect       effect;

		// These three matrices are passed into the shader
		// to position our skybox
		private Matrix World;
		private Matrix View;
		private Matrix Projection;

		public SkyBox(Game game, string textureName, string effectName)
		: base(game) {
			this.textureName = textureName;
			if (textureName == null) { this.textureName = "UtilityComponents/SkyBox/IDCube"; }
			this.effectName = effectName;
			if (effectName == null) { this.effectName = "UtilityComponents/SkyBox/SkyBox"; }
			UpdateOrder = DrawOrder = 30;
		}
		public override void Initialize() {
			base.Initialize();
		}

		protected override void LoadContent() {
			screen = Game.GraphicsDevice;
			// The camera must be registered as a service before LoadContent; Update dereferences
			// it without a null check.
			camera = (PerspectiveCamera)Game.Services.GetService(typeof(PerspectiveCamera));
			texture = Game.Content.Load<TextureCube>(textureName);
			effect = Game.Content.Load<Effect>(effectName);
			CreateSkyboxVertexBuffer();
			base.LoadContent();
		}
		/// <summary>
		/// Builds 12 triangles (36 vertices, 6 per face) of a unit cube from -1 to 1; the order
		/// within each face does not matter because culling is off when drawing.
		/// </summary>
		private void CreateSkyboxVertexBuffer() {
			Vector3 p0 = new Vector3(-1, -1, -1);
			Vector3 p1 = new Vector3(1, -1, -1);
			Vector3 p2 = new Vector3(-1, 1, -1);
			Vector3 p3 = new Vector3(1, 1, -1);
			Vector3 p4 = new Vector3(-1, -1, 1);
			Vector3 p5 = new Vector3(1, -1, 1);
			Vector3 p6 = new Vector3(-1, 1, 1);
			Vector3 p7 = new Vector3(1, 1, 1);
			VertexPosition[] vps = new VertexPosition[36];
			// North Face
			int i = 0;
			vps[i++] = new VertexPosition(p0);
			vps[i++] = new VertexPosition(p2);
			vps[i++] = new VertexPosition(p3);
			vps[i++] = new VertexPosition(p0);
			vps[i++] = new VertexPosition(p3);
			vps[i++] = new VertexPosition(p1);

			// East Face
			vps[i++] = new VertexPosition(p1);
			vps[i++] = new VertexPosition(p3);
			vps[i++] = new VertexPosition(p7);
			vps[i++] = new VertexPosition(p1);
			vps[i++] = new VertexPosition(p7);
			vps[i++] = new VertexPosition(p5);

			// South face
			vps[i++] = new VertexPosition(p4);
			vps[i++] = new VertexPosition(p7);
			vps[i++] = new VertexPosition(p6);
			vps[i++] = new VertexPosition(p4);
			vps[i++] = new VertexPosition(p5);
			vps[i++] = new VertexPosition(p7);

			// West face
			vps[i++] = new VertexPosition(p4);
			vps[i++] = new VertexPosition(p6);
			vps[i++] = new VertexPosition(p2);
			vps[i++] = new VertexPosition(p4);
			vps[i++] = new VertexPosition(p2);
			vps[i++] = new VertexPosition(p0);

			// Top Face
			vps[i++] = new VertexPosition(p2);
			vps[i++] = new VertexPosition(p6);
			vps[i++] = new VertexPosition(p7);
			vps[i++] = new VertexPosition(p2);
			vps[i++] = new VertexPosition(p7);
			vps[i++] = new VertexPosition(p3);

			// Bottom Face 
			vps[i++] = new VertexPosition(p0);
			vps[i++] = new VertexPosition(p5);
			vps[i++] = new VertexPosition(p4);
			vps[i++] = new VertexPosition(p0);
			vps[i++] = new VertexPosition(p1);
			vps[i++] = new VertexPosition(p5);

			vdcl = new VertexDeclaration(VertexPosition.VertexElements);
			// One entry per vertex: 36 positions.
			vb = new VertexBuffer(screen, vdcl, vps.Length, BufferUsage.WriteOnly);
			vb.SetData<VertexPosition>(vps);
		}

		protected override void UnloadContent() {
			if (vdcl != null) { vdcl.Dispose(); }
			vdcl = null;
			if (vb != null) { vb.Dispose(); }
			vb = null;
			if (effect != null) { Game.Content.UnloadAsset(effectName); }
			effect = null;
			if (texture != null) { Game.Content.UnloadAsset(textureName); }
			texture = null;
			base.UnloadContent();
		}
		/// <summary>
		/// Update each time step.
		/// Mainly needed to tell the skybox where to put itself so that it always looks infinite
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime) {
			Vector3 _cameraPosition = camera.GetPosition();
			// Translation only, so the cube moves with the camera but keeps world orientation and
			// the sky does not turn with the view.
			World = Matrix.CreateTranslation(_cameraPosition);
			View = camera.View;
			Projection = camera.Projection;
			base.Update(gameTime);
		}
		/// <summary>
		/// Draws the cube texture around the camera.
		/// </summary>
		/// <param name="gameTime">Current time in the game</param>
		public override void Draw(GameTime gameTime) {
			// Depth writes and culling are saved here and restored after drawing so later
			// components see the render state unchanged.
			DepthStencilState _initialDepthBufferState = screen.DepthStencilState;
			RasterizerState _initialCullMode = screen.RasterizerState;
			// With no depth writes the sky leaves the depth buffer alone, so geometry drawn later
			// is never hidden behind it.
			screen.DepthStencilState = DepthStencilState.DepthRead;
			// The camera sits inside the cube and sees back faces, so culling is turned off
			// instead of depending on winding.
			screen.RasterizerState = RasterizerState.CullNone;

			// Technique and parameter names must match the effect file exactly, or the indexer
			// finds nothing.
			effect.CurrentTechnique = effect.Techniques["SkyBox"];
			effect.Parameters["World"].SetValue(World);
			effect.Parameters["View"].SetValue(View);
			effect.Parameters["Projection"].SetValue(Projection);
			effect.Parameters["CubeTexture"].SetValue(texture);
			foreach (EffectPass _pass in effect.CurrentTechnique.Passes) {
				_pass.Apply();
				screen.SetVertexBuffer(vb);
				// 12 triangles matches the 36 vertices in the buffer.
				screen.DrawPrimitives(PrimitiveType.TriangleList, 0, 12);
			}

			screen.RasterizerState = _initialCullMode;
			screen.DepthStencilState = _initialDepthBufferState;
			base.Draw(gameTime);
		}
	}
}

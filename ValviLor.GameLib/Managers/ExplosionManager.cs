#region Using Statements

using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace ValviLor.GameLib.Managers
{
    /// <summary>
    /// An explosion component that produces a "puff" of 2D particles.
    /// 
    /// Supported configuration options:
    /// 
    ///     DrawOrder    -  Draw ordering for 2D particles, relative to other game components.
    ///     UpdateOrder  -  Update order for 2D updates, relative to other game components.
    /// </summary>
    public class ExplosionManager : DrawableGameComponent
    {
        // Constructor/creation
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">
        /// The owner Game instance.
        /// </param>
        public ExplosionManager (Game game, Shape shape)
            : base(game)
        {
            Particles2D = new List<Particle2D>();
            this.shape = shape;
            this.DrawOrder = ValviLor.GameLib.Config.UIOrdering.TopScreenDrawOrder;

            this.UpdateOrder = ValviLor.GameLib.Config.UIOrdering.TopScreenUpdateOrder;
            // The service is added in the constructor, so other components can find it before
            // Initialize runs.
            GameHelper.TryAddService<ExplosionManager>(game.Services, this);
        }
        public ExplosionManager(Game game)
            : this(game, Shape.Smooth)
        {
        }
        #endregion

        #region Fields

        // Particle management
        List<Particle2D> Particles2D;

        #endregion // Fields

        ContentManager cm;

        SoundEffect small;
        SoundEffect medium;
        SoundEffect large, largeClatter;

        Texture2D tex2D;

        SpriteBatch batch;
        AudioManager audio;

        System.Random prng;

        Shape shape;
        #region Initialization/Loading

        /// <summary>
		/// Initializes the component. Called once at construction time.
		/// Generally used to establish default values of class members.
		/// </summary>
        public override void Initialize()
        {
            cm = new ContentManager(Game.Services, "Content");
            batch = new SpriteBatch(Game.GraphicsDevice);
            
            base.Initialize();
        }

        /// <summary>
        /// Loads the graphical content required for display.
        /// Called one time before the first call to Draw, and after each module reset.
        /// </summary>
        protected override void LoadContent()
        {
            audio = GameHelper.GetService<AudioManager>(Game.Services);
            // Particles take their randomness from a shared Random service, which must be
            // registered before LoadContent.
            prng = GameHelper.GetService<Random>(Game.Services);

            tex2D = cm.Load<Texture2D>("UtilityComponents/Explosion/Explosion" + shape.ToString());
            large = cm.Load<SoundEffect>("UtilityComponents/Explosion/Large");
            largeClatter = cm.Load<SoundEffect>("UtilityComponents/Explosion/LargeClatter");
            medium = cm.Load<SoundEffect>("UtilityComponents/Explosion/Medium");
            small = cm.Load<SoundEffect>("UtilityComponents/Explosion/Small");

            base.LoadContent();
        }

        /// <summary>
		/// Unloads the content and removes this component from the game.
		/// </summary>
        protected override void UnloadContent()
        {
            base.UnloadContent();
            // Unloading removes this component from the service registry and from the game
            // components, so it does not get loaded again after a device reset.
            GameHelper.RemoveService(Game.Services, typeof(ExplosionManager), this);
            Game.Components.Remove(this);
            cm.Dispose();
            batch.Dispose();
        }

        #endregion

        #region Particle explosion control

        /// <summary>
        /// Set the explosion to a new shape
        /// </summary>
        /// <param name="Shape"></param>
        public void SetShape(Shape Shape)
        {
            this.shape = Shape;
            // Before Initialize no ContentManager exists, so only the shape is stored and
            // LoadContent picks the texture up later.
            if (cm != null)
            {
                this.tex2D = cm.Load<Texture2D>("UtilityComponents/Explosion/Explosion" + Shape.ToString());
            }
        }
        public Shape ExplosionShape { get { return shape; } set { SetShape(value); } }

        #endregion // Explosion control

        #region Update

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // Count() is read on every pass because RemoveAt shrinks the list; i advances only
            // when the particle is kept, so the element that moves into slot i is not skipped.
            for (int i = 0; i < Particles2D.Count(); )
            {
                Particle2D particle = Particles2D[i];
                particle.Update(gameTime);
                if (!particle.Live)
                    Particles2D.RemoveAt(i);
                else
                    Particles2D[i++] = particle;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Allows the game component to draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            // Additive blending makes overlapping particles brighten each other, so crowded
            // explosions look hotter.
            batch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, DrawHelper.SSM);
            foreach (Particle2D particle in Particles2D)
                particle.Draw(batch);
            batch.End();
            base.Draw(gameTime);
        }

        public bool Exploding2D()
        {
            return Particles2D.Count() > 0;
        }

        public void AddExplosion2D(Vector2 position, Size size)
        {
            int count;
            float sz;
            float age;
            SoundEffect efx;
            switch (size)
            {
                case Size.Small:
                    count = 3;
                    sz =10f;
                    age = 0.3f;
                    efx = small;
                    break;

                case Size.Medium:
                    count = 6;
                    sz = 50f;
                    age = 0.9f;
                    efx = medium;
                    break;

                case Size.Large:
                    count = 10;
                    sz = 80f;
                    age = 2.0f;
                    efx = large;
                    break;

                case Size.LargeClatter:
                    count = 12;
                    sz = 100f;
                    age = 2.0f;
                    efx = largeClatter;
                    break;

                default:
                    throw new ArgumentException("Bad size?");
                    
            }
            for (int i = 0; i < count; ++i)
                Particles2D.Add(new Particle2D(position, sz, age, prng, tex2D));
            // Particles are still added when no AudioManager service is present; only the sound is
            // skipped.
            if (audio != null)
                audio.PlayFX(efx, 1, 0);
        }
        #endregion

        public enum Size
        {
            Small,
            Medium,
            Large,
            LargeClatter
        };
        public enum Shape
        {
            Fuzzy,
            Smooth
        };
        #region class Particle2D
        //The struct which holds 2D particle data
        private struct Particle2D
        {
            /// <summary>
            /// Texture for this particle.
            /// </summary>
            public Texture2D Texture;

            /// <summary>
            /// Creation time.
            /// </summary>
            public float BirthTime;// The seconds since game heartbeat began that the particle came into being

            /// <summary>
            /// Max age allowed for this particle.
            /// </summary>
            public float MaxAge;

            /// <summary>
            /// Used to calculating particle position later on.
            /// </summary>
            public Vector2 OriginalPosition;

            /// <summary>
            /// The acceleration (and direction) of the particle.
            /// </summary>
            public Vector2 Acceleration, Direction;

            /// <summary>
            /// The current position of the particle
            /// </summary>
            public Vector2 Position;

            /// <summary>
            /// The scale of the particle
            /// </summary>
            public float Scale;

            /// <summary>
            /// Modulate color of the particle.
            /// </summary>
            public Color ModColor;

            /// <summary>
            /// True while the particle is alive; false once it can be removed.
            /// </summary>
            public bool Live;

            /// <summary>
            /// The particle rotation
            /// </summary>
            public float Rotation;

            #region Methods

            /// <summary>
            /// Preconfigured constructor
            /// </summary>
            /// <param name="position"></param>
            /// <param name="size"></param>
            /// <param name="maxAge"></param>
            /// <param name="texture"></param>
            public Particle2D(Vector2 position, float size, float maxAge, Random prng, Texture2D texture)
            {
                this.Texture = texture;

                BirthTime = -1;
                MaxAge = maxAge;

                OriginalPosition = Position = position;
                Scale = 0.25f;
                ModColor = Color.White;

                // Spread distance is uniform in [0, size), and the angle is a whole number of
                // degrees in 0 to 359.
                float particleDistance = (float)(prng.NextDouble() * size);
                Vector2 displacement = new Vector2(particleDistance, 0);
                float angle = MathHelper.ToRadians(prng.Next(360));

                displacement = Vector2.Transform(displacement, Matrix.CreateRotationZ(angle));
                // Direction is twice the displacement, so with the motion below the particle comes
                // to rest at exactly the displacement.
                Direction = displacement * 2f;
                Acceleration = -Direction;
                Live = true;

                // set the rotation to random
                Rotation = MathHelper.ToRadians(prng.Next(360));
            }

            /// <summary>
            /// Update each particle's state.
            /// </summary>
            /// <param name="gameTime"></param>
            public void Update(GameTime gameTime)
            {
                float now = (float)gameTime.TotalGameTime.TotalSeconds;

                // Set the time of Birth, on first update
                if (BirthTime < 0)
                    BirthTime = now;

                float aget = now - BirthTime;

                // Maximum age check
                if (MaxAge < aget)
                {
                    Live = false;
                    return;
                }

                float ageFactor = aget / MaxAge;

                // With Acceleration = -Direction this is Direction * (f - f*f/2) + origin, so the
                // particle slows down and stops at half its displacement when f = 1, with no
                // overshoot.
                Position = 0.5f * Acceleration * ageFactor * ageFactor
                    + Direction * ageFactor + OriginalPosition;

                float invAgeFactor = 1.0f - ageFactor;

                // All four channels fade from 1 to 0 together; with additive blending a black
                // colour adds nothing, so the particle fades out.
                ModColor = new Color(
                    new Vector4(invAgeFactor, invAgeFactor, invAgeFactor, invAgeFactor));

                Vector2 dist = Position - OriginalPosition;
                float distance = dist.Length();

                // A particle starts at scale 50/30 ≈ 1.67 and grows with distance; for example 60
                // units out gives (50 + 60) / 30 ≈ 3.67.
                Scale = (50.0f + distance) / 30f;
            }

            /// <summary>
            /// Draw each particle.
            /// </summary>
            /// <param name="batch"></param>
            public void Draw(SpriteBatch batch)
            {
                batch.Draw(Texture, Position, null, ModColor,
                    Rotation, new Vector2(Texture.Width / 2, Texture.Height / 2),
                    Scale, SpriteEffects.None, 1.0f);
            }

            #endregion Methods
        }
        #endregion class Particle2D
    }
}

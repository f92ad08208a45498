/*
 * Holds a perspective projection and a view matrix and is registered as a game service. It derives
 * the inverse projection, the inverse view, the frustum used by CanSee, and the camera's position
 * and basis vectors on first read, then caches them. Assigning Projection or View drops the cached
 * values that depend on it, so the next read rebuilds them. The three-argument SetProjection
 * reuses the stored aspect ratio, which Initialize fills from the viewport.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValviLor.GameLib
{
    public class PerspectiveCamera : GameComponent
    {
        public PerspectiveCamera(Game game) : base(game)
        {
            // The camera starts with identity matrices and empty caches; an aspect ratio of zero
            // marks it as not yet chosen.
            this.projectionMatrix = Matrix.Identity;
            this.viewMatrix = Matrix.Identity;
            this.invProjectionMatrix = null;
            this.frustum = null;
            this.vectorsValid = false;
            this.aspectRatio = 0.0f;

            GameHelper.TryAddService<PerspectiveCamera>(game.Services, this);
        }

        public override void Initialize()
        {
            // The viewport is used only while the ratio is still zero, so a nonzero ratio already
            // passed to SetProjection is kept.
            if (aspectRatio == 0.0f)
                aspectRatio = Game.GraphicsDevice.Viewport.AspectRatio;

           
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        float aspectRatio;
        Matrix projectionMatrix, viewMatrix;
        Matrix? invProjectionMatrix;
        BoundingFrustum frustum;

        public Matrix Projection
        {
            get { return projectionMatrix; }
            set
            {
                projectionMatrix = value;
                invProjectionMatrix = null;
                frustum = null;
            }
        }

        /// <summary>
        /// Sets the camera projection matrix using a positive near/far plane distance and FOV in degrees.
        /// </summary>
        public void SetProjection(float fieldOfView, float nearPlane, float farPlane)
        {
            SetProjection(fieldOfView, nearPlane, farPlane, this.aspectRatio);
        }

        public void SetProjection(float fieldOfView, float nearPlane, float farPlane, float aspectRatio)
        {
            this.aspectRatio = aspectRatio;
            // Field of view is given in degrees; 60 becomes about 1.047 radians before the matrix
            // is built.
            this.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fieldOfView),
                this.aspectRatio, nearPlane, farPlane);
        }

        public Matrix InverseProjection
        {
            get
            {
                if (!invProjectionMatrix.HasValue)
                    invProjectionMatrix = Matrix.Invert(projectionMatrix);

                return invProjectionMatrix.Value;
            }
        }

        public BoundingFrustum Frustum
        {
            get
            {
                // XNA multiplies row vectors, so View * Projection maps world space to clip space,
                // which is the matrix BoundingFrustum expects.
                if (frustum == null)
                    frustum = new BoundingFrustum(View * Projection);
                return frustum;
            }
        }

        public bool CanSee(BoundingBox box)
        {
            // Any result other than Disjoint, including Intersects, counts as visible, so a partly
            // visible box passes.
            return Frustum.Contains(box) != ContainmentType.Disjoint;
        }
        public bool CanSee(BoundingSphere sphere)
        {
            return Frustum.Contains(sphere) != ContainmentType.Disjoint;
        }
        public bool CanSee(Vector3 point)
        {
            return Frustum.Contains(point) != ContainmentType.Disjoint;
        }

        public Matrix View
        {
            get { return viewMatrix; }
            set
            {
                viewMatrix = value;
                frustum = null;
                invViewMatrix = null;
                vectorsValid = false;
            }
        }

        private Matrix? invViewMatrix;

        public Matrix InverseView
        {
            get
            {
                if (!invViewMatrix.HasValue)
                    invViewMatrix = Matrix.Invert(viewMatrix);

                return invViewMatrix.Value;
            }
        }

        protected Vector3 position, up, heading, strafe;
        protected bool vectorsValid;

        public void SetViewFromLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            this.position = position;
            // Target must differ from position, and up must not be parallel to the heading, or a
            // zero vector is normalized.
            heading = Vector3.Normalize(target - position);
            strafe = Vector3.Normalize(Vector3.Cross(heading, up));
            // Recomputing up as strafe cross heading makes the three vectors perpendicular even
            // when the given up was tilted toward the target.
            this.up = Vector3.Cross(strafe, heading);

            View = Matrix.CreateLookAt(this.position, target, this.up);
            // Must follow the View assignment, which clears the flag, so the vectors just computed
            // are kept instead of being rebuilt from InverseView.
            vectorsValid = true;
        }

        private void CalcVectors()
        {
            if (!vectorsValid)
            {
                // Used only when the view was assigned directly; the position and each basis
                // direction are taken from view space back to the world by InverseView.
                position = Vector3.Transform(Vector3.Zero, InverseView);
                up = Vector3.TransformNormal(Vector3.Up, InverseView);
                heading = Vector3.TransformNormal(Vector3.Forward, InverseView);
                strafe = Vector3.TransformNormal(Vector3.Right, InverseView);
            }

            vectorsValid = true;
        }

        public void GetViewVectors(out Vector3 position, out Vector3 up, out Vector3 heading, out Vector3 strafe)
        {
            CalcVectors();
            position = this.position;
            up = this.up;
            heading = this.heading;
            strafe = this.strafe;
        }

        public void GetViewAngles(out float pitch, out float yaw, out float roll)
        {
            CalcVectors();
            // Each angle is measured between heading and its projection with one component zeroed:
            // Y for pitch, X for yaw, Z for roll.
            Vector3 proj = this.heading;
            proj.Y = 0;
            proj.Normalize();

            // For a unit heading the dot product equals the projection's length, so each angle
            // lies from 0 to 90 degrees. Heading (0, 0.6, -0.8) gives pitch acos(0.8) ≈ 36.87, yaw
            // 0 and roll acos(0.6) ≈ 53.13.
            pitch = MathHelper.ToDegrees((float)Math.Acos(Vector3.Dot(this.heading, proj)));
            proj = this.heading;
            proj.X = 0;
            proj.Normalize();

            yaw = MathHelper.ToDegrees((float)Math.Acos(Vector3.Dot(this.heading, proj)));
            proj = this.heading;
            proj.Z = 0;
            proj.Normalize();

            roll = MathHelper.ToDegrees((float)Math.Acos(Vector3.Dot(this.heading, proj)));
        }

        public Vector3 GetPosition()
        {
            CalcVectors();
            return position;
        }
    }
}

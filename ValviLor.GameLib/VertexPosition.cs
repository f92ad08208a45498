/*
 * Vertex holding only a position, described by one three-float Position element at offset 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Vertex with position
    /// </summary>
    public struct VertexPosition
    {
        public Vector3 Position;

        public VertexPosition(Vector3 position)
        {
            this.Position = position;
        }

        public static readonly VertexElement[] VertexElements = new[] {
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0)
            };
        /// <summary>
        /// sizeof(float) * 3 = 4 * 3 = 12 bytes, matching the single Vector3 element.
        /// </summary>
        public static readonly int SizeInBytes = sizeof(float) * 3;
    }
}

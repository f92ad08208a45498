// Stand-in for the XNA sprite-sheet sample's runtime (SpriteSheetRuntime): one texture holding many
// images side by side, with the rectangle of each; read from content built by stubs/SpriteSheetPipeline.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        readonly List<Rectangle> rectangles;

        public SpriteSheet(Texture2D texture, List<Rectangle> rectangles)
        {
            Texture = texture;
            this.rectangles = rectangles;
        }

        public Texture2D Texture { get; private set; }

        public int Count { get { return rectangles.Count; } }

        public Rectangle SourceRectangle(int index)
        {
            return rectangles[index];
        }
    }

    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            var texture = input.ReadObject<Texture2D>();
            var rectangles = input.ReadObject<List<Rectangle>>();
            return new SpriteSheet(texture, rectangles);
        }
    }
}

// Stand-in for the XNA sprite-sheet sample's content pipeline: the importer reads a list of image
// files (one a line, relative to the list), the processor packs them side by side into one texture
// and keeps each image's rectangle, and the writer hands them to SpriteSheetRuntime's reader.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace SpriteSheetPipeline
{
    [ContentImporter(".sheet", DisplayName = "Sprite Sheet Importer", DefaultProcessor = "SpriteSheetProcessor")]
    public class SpriteSheetImporter : ContentImporter<string[]>
    {
        public override string[] Import(string filename, ContentImporterContext context)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            return File.ReadAllLines(filename)
                .Select(l => l.Trim())
                .Where(l => l.Length != 0)
                .Select(l => Path.Combine(folder, l))
                .ToArray();
        }
    }

    public class SpriteSheetContent
    {
        public Texture2DContent Texture = new Texture2DContent();
        public List<Rectangle> Rectangles = new List<Rectangle>();
    }

    [ContentProcessor(DisplayName = "Sprite Sheet Processor")]
    public class SpriteSheetProcessor : ContentProcessor<string[], SpriteSheetContent>
    {
        public override SpriteSheetContent Process(string[] input, ContentProcessorContext context)
        {
            var images = input.Select(file =>
            {
                var texture = context.BuildAndLoadAsset<TextureContent, TextureContent>(
                    new ExternalReference<TextureContent>(file), "TextureProcessor");
                texture.ConvertBitmapType(typeof(PixelBitmapContent<Color>));
                return texture.Faces[0][0];
            }).ToList();

            var sheet = new SpriteSheetContent();
            // Images are laid in one row, left to right, with no gap, so the sheet is as wide as
            // all images together and as tall as the tallest; the sample's packer instead arranges
            // them in a roughly square block with a border around each.
            var packed = new PixelBitmapContent<Color>(images.Sum(i => i.Width), images.Max(i => i.Height));
            int x = 0;
            foreach (var image in images)
            {
                var rectangle = new Rectangle(x, 0, image.Width, image.Height);
                BitmapContent.Copy(image, new Rectangle(0, 0, image.Width, image.Height), packed, rectangle);
                sheet.Rectangles.Add(rectangle);
                x += image.Width;
            }
            sheet.Texture.Mipmaps.Add(packed);
            return sheet;
        }
    }

    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter output, SpriteSheetContent value)
        {
            output.WriteObject(value.Texture);
            output.WriteObject(value.Rectangles);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheetReader, SpriteSheetRuntime";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheet, SpriteSheetRuntime";
        }
    }
}

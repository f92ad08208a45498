// Stand-in for the XNA 3.1 call forms that MonoGame (XNA 4.0 API) has in another form; each hands on
// to MonoGame.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public static class Xna31Extensions
    {
        extension(GameTime gameTime)
        {
            public TimeSpan TotalRealTime { get { return gameTime.TotalGameTime; } }
        }

        extension(Color)
        {
            public static Color TransparentBlack { get { return Color.Transparent; } }
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        AlphaBlend,
        Additive,
    }

    public enum SaveStateMode
    {
        SaveState,
    }

    public static class Xna31SpriteBatchExtensions
    {
        extension(SpriteBatch batch)
        {
            // XNA 3.1's AlphaBlend is not premultiplied.
            public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
            {
                batch.Begin(sortMode, blendMode == SpriteBlendMode.Additive ? BlendState.Additive : BlendState.NonPremultiplied);
            }
        }
    }
}

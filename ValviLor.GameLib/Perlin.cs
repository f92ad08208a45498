/*
 * Deterministic value noise. Integer coordinates are hashed with the seed and squeezed into 0..1,
 * smoothed by a weighted neighbour average, linearly interpolated between integer points, and
 * summed over octaves that double in frequency as amplitude is multiplied by persistence. The same
 * seed and inputs always give the same result, and for non-negative inputs each stage is a
 * normalized weighted average, so results stay within 0..1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValviLor.GameLib {
	class Perlin {
		private UInt32 seed;
		private Single persistence;
		private UInt32 octaves;

		public Perlin(UInt32 seed) {
			// The seed is hashed once here so that nearby seeds give unrelated sequences.
			this.seed = MathHelp.Hash(seed);
			this.persistence = 0.5f;
			this.octaves = 4;
		}
		public Perlin(UInt32 seed, Single persistence, UInt32 octaves) {
			this.seed            = MathHelp.Hash(seed);
			this.persistence = persistence;
			this.octaves     = octaves;
		}

		public Single Static1D(UInt32 value) {
			return MathHelp.Smoosh(MathHelp.Hash(value + seed));
		}
		public Single Static2D(UInt32 x, UInt32 y)  {
			// Nested hashing folds each coordinate in turn, so (x, y) and (y, x) give different
			// values.
			return MathHelp.Smoosh(MathHelp.Hash(x + MathHelp.Hash(y + seed)));
		}
		public Single Static3D(UInt32 x, UInt32 y, UInt32 z) {
			return MathHelp.Smoosh(MathHelp.Hash(x + MathHelp.Hash(y + MathHelp.Hash(z + seed))));
		}
		public Single Static4D(UInt32 x, UInt32 y, UInt32 z, UInt32 t) {
			// z and t are added before hashing, so swapping them, or moving one unit from one to
			// the other, gives the same value.
			return MathHelp.Smoosh(MathHelp.Hash(x + MathHelp.Hash(y + MathHelp.Hash(z + t + seed))));
		}

		public Single SStatic1D(UInt32 x) {
			// Weights of 1/2, 1/4 and 1/4 sum to 1; at x = 0, x - 1 wraps to UInt32.MaxValue.
			return Static1D(x) / 2 + Static1D(x - 1) / 4 + Static1D(x + 1) / 4;
		}
		public Single SStatic2D(UInt32 x, UInt32 y) {
			Single center = Static2D(x - 1, y - 1) + Static2D(x + 1, y - 1) + Static2D(x - 1, y + 1) + Static2D(x + 1, y + 1);
			Single edge   = Static2D(x - 1, y) + Static2D(x + 1, y) + Static2D(x, y - 1) + Static2D(x, y + 1);
			Single orig   = Static2D(x, y);
			// Corners weigh 1/16 each, edges 1/8 each and the centre 1/4, for a total of 1.
			return center / 16 + edge / 8 + orig / 4;
		}

		public Single InterpNoise1D(Single x) {
			UInt32 i;
			Single f;
			// For example, x = 3.25 gives i = 3 and f = 0.25, so the result is three quarters of
			// SStatic1D(3) plus a quarter of SStatic1D(4).
			MathHelp.IntFrac(x, out i, out f);

			Single a = SStatic1D(i);
			Single b = SStatic1D(i + 1);

			return MathHelp.Lerp(a, b, f);
		}
		public Single InterpNoise2D(Single x, Single y) {
			UInt32 xi;
			Single xf;
			MathHelp.IntFrac(x, out xi, out xf);

			UInt32 yi;
			Single yf;
			MathHelp.IntFrac(y, out yi, out yf);

			Single v1 = SStatic2D(xi, yi);
			Single v2 = SStatic2D(xi + 1, yi);
			Single v3 = SStatic2D(xi, yi + 1);
			Single v4 = SStatic2D(xi + 1, yi + 1);

			Single r1 = MathHelp.Lerp(v1, v2, xf);
			Single r2 = MathHelp.Lerp(v3, v4, xf);
			// Bilinear interpolation: blends along x on both rows, then between the rows along y.
			Single p  = MathHelp.Lerp(r1, r2, yf);

			return p;
		}

		public Single Perlin1D(Single x) {
			Single tot  = 0;
			Single maxv = 0;
			UInt32 freq = 1u;
			Single amp  = 1;
			// With the default 4 octaves and persistence 0.5, the amplitudes 1, 0.5, 0.25 and
			// 0.125 sum to 1.875, which tot is divided by; 0 octaves leaves maxv at 0 and returns
			// NaN.
			for (Int32 i = 0; i < octaves; i++) {
				Single s = InterpNoise1D(x * freq);
				tot  = tot  + s * amp;
				maxv = maxv + amp;
				freq = freq * 2u;
				amp *= persistence;
			}
			return tot / maxv;
		}
		public Single Perlin2D(Single x, Single y) {
			Single tot  = 0;
			Single maxv = 0;
			UInt32 freq = 1u;
			Single amp  = 1;
			for (Int32 i = 0; i < octaves; i++) {
				Single s = InterpNoise2D(x * freq, y * freq);
				tot  = tot  + s * amp;
				maxv = maxv + amp;
				freq = freq * 2u;
				amp *= persistence;
			}
			return tot / maxv;
		}
	}
}

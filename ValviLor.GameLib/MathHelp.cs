/*
 * Static numeric helpers for clamping, shuffling, interpolating, splitting floats into integer and
 * fraction parts, tracking ranges and rescaling, plus integer hashes and a map from 32-bit values
 * into 0..1 that the noise code uses.
 */
using Microsoft.Xna.Framework;
using System;

namespace ValviLor.GameLib {
	public class MathHelp {
		/// <summary>
		/// Bounds are inclusive, so Clamp(5, 0, 3) returns 3 and Clamp(-2, 0, 3) returns 0.
		/// </summary>
		public static Int32 Clamp(Int32 value, Int32 low, Int32 high) {
			if (value <= low) { return low; }
			if (high <= value) { return high; }
			return value;
		}
		public static void Shuffle<T>(T[] list, System.Random rnd) {
			// Shuffles in place from the last index down, swapping each slot with a random index
			// in [0, i]; Next excludes its upper bound, hence i + 1.
			for (Int32 i = list.Length - 1; 0 < i; i--) {
				Int32 ri = rnd.Next(0, i + 1);
				T t = list[ri];
				list[ri] = list[i];
				list[i] = t;
			}
		}

		public static Single Lerp(Single a, Single b, Single ratio) {
			return (a * (1 - ratio)) + (b * (ratio));
		}
		public static Single Cerp(Single a, Single b, Single ratio) {
			// Cosine easing: a ratio of 0 gives 0, 0.5 gives 0.5 and 1 gives 1, with a flat slope
			// at both ends.
			Single ft = (Single)(1 - Math.Cos(ratio * Math.PI)) / 2;
			return (a * (1 - ft)) + (b * ft);
		}

		public static void IntFrac(Single x, out Int32 i, out Single f) {
			i = (Int32)x;
			f = x - i;
			// The cast truncates toward zero, so negatives are floored by hand: -1.25 casts to -1
			// with f = -0.25, which is corrected to i = -2 and f = 0.75.
			if (x < 0 && f != 0) { i = i - 1; f = f + 1; }
		}
		/// <summary>
		/// Has no negative correction, so it only splits as expected for non-negative x.
		/// </summary>
		public static void IntFrac(Single x, out UInt32 i, out Single f) {
			i = (UInt32)x;
			f = x - i;
		}

		/// <summary>
		/// Widens the running min and max to include v and returns v unchanged, so a call can wrap
		/// an expression inline.
		/// </summary>
		public static Single MinMax(Single v, ref Single min, ref Single max) {
			if (v < min) { min = v; }
			if (max < v) { max = v; }
			return v;
		}
		public static int MinMax(int v, ref int min, ref int max) {
			if (v < min) { min = v; }
			if (max < v) { max = v; }
			return v;
		}

		public static Single RescaleRange(Single v, Single min, Single max) {
			return min + v * (max - min);
		}
		public static Single Rescale01(Single v, Single min, Single max) {
			return (v - min) / (max - min);
		}

		/// <summary>
		/// A pretty decent hash function,
		/// Just used here to smooth out the input values so they aren't super close together.
		/// </summary>
		public static UInt32 Hash(UInt32 a) {
			// Mixes bits through alternating adds, xors and shifts, relying on UInt32 wraparound.
			a = (a + (UInt32)0x7ed55d16) + (a << 12);
			a = (a ^ (UInt32)0xc761c23c) ^ (a >> 19);
			a = (a + (UInt32)0x165667b1) + (a << 5);
			a = (a + (UInt32)0xd3a2646c) ^ (a << 9);
			a = (a + (UInt32)0xfd7046c5) + (a << 3);
			a = (a ^ (UInt32)0xb55a4f09) ^ (a >> 16);
			return a;
		}
		public static UInt32 Hash2(UInt32 value, UInt32 seed) {
			UInt32 h = (value * (value * (value * seed * 15731) + 789221)) + 1376312589;
			// Products wrap on overflow, and the modulo then keeps results below 1000000000.
			return h % 1000000000;
		}
		/// <summary>
		/// Squishes 0x00000000 - 0xffffffff to 0.0 - 1.0
		/// </summary>
		public static Single Smoosh(UInt32 value) {
			// Divides by 2^32 + 1 so the largest input stays below 1.0 in double precision, but
			// the cast to Single can round values that close up to 1.0.
			return (Single)(value / 4294967297.0);
		}
	}
}

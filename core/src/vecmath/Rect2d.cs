/*
 * Stores a rectangle as an origin (x, y) and a signed size (w, h); a negative width or height
 * means the rectangle extends left or down from the origin. The conversion operators copy the four
 * components unchanged. The containment, overlap and bounding-box methods find each axis's true
 * minimum and maximum, so they accept rectangles that are not normalized. No method changes the
 * receiver.
 */
using System;
using System.Runtime.CompilerServices;
using static core.Module1;
using static System.Math;
using System.Windows;

namespace core.vecmath {
	public struct Rect2d {
		const MethodImplOptions Aggressive = MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization;
		public double x, y, w, h;
		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Rect2d(double a,double b,double c,double d) {
			x = a;
			y = b;
			w = c;
			h = d;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Rect2d(Point2d a, Vector2d b) {
			x = a.x;
			y = a.y;
			w = b.x;
			h = b.y;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static explicit operator Rect2d(Rect r) {
			return new Rect2d(r.X, r.Y, r.Width, r.Height);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static explicit operator Rect2d(System.Drawing.Rectangle r) {
			return new Rect2d(r.X, r.Y, r.Width, r.Height);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static explicit operator Rect2d(Rect2i r) {
			return new Rect2d(r.x, r.y, r.w, r.h);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static bool operator ==(Rect2d a, Rect2d b) {
			// Uses exact floating-point comparison, so a rectangle and its normalized form compare
			// unequal, and a NaN field makes == false.
			return a.x == b.x && a.w == b.w && a.y == b.y && a.h == b.h;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static bool operator !=(Rect2d a, Rect2d b) {
			return !(a == b);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public bool isContained(Point2d p, bool rightClosure = false) {
			return (
				(!rightClosure ?
					w >= 0 ?
						p.x >= x && p.x < x + w
					:
						p.x >= x + w && p.x < x
				:
					w >= 0 ?
						p.x >= x && p.x <= x + w
					:
						p.x >= x + w && p.x <= x
				) &&
				(!rightClosure ?
					h >= 0 ?
						p.y >= y && p.y < y + h
					:
						p.y >= y + h && p.y < y
				:
					h >= 0 ?
						p.y >= y && p.y <= y + h
					:
						p.y >= y + h && p.y <= y)
			);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static bool intersected(Rect2d a, Rect2d b, bool rightClosure = false) {
			// Min and Max give the true extent when w is negative; for example, x = 5 and w = -3
			// give [2, 5].
			var aminx = Min(a.x, a.x + a.w);
			var bminx = Min(b.x, b.x + b.w);
			var amaxx = Max(a.x, a.x + a.w);
			var bmaxx = Max(b.x, b.x + b.w);
			// Without rightClosure, touching edges do not count, so [0, 2] and [2, 4] are
			// disjoint. The y axis is checked only after the x ranges overlap.
			if (rightClosure ? amaxx < bminx || bmaxx < aminx : amaxx <= bminx || bmaxx <= aminx)
				return false;

			var aminy = Min(a.y, a.y + a.h);
			var bminy = Min(b.y, b.y + b.h);
			var amaxy = Max(a.y, a.y + a.h);
			var bmaxy = Max(b.y, b.y + b.h);

			var ret = rightClosure ? amaxy < bminy || bmaxy < aminy
				: amaxy <= bminy || bmaxy <= aminy;

			return !ret;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static Rect2d makeInclusionRect(Rect2d a, Rect2d b) {
			// Only a strictly positive width keeps x as the left edge. A zero width takes x + w,
			// which is the same value.
			var ax = a.w > 0 ? a.x : a.x + a.w;
			var bleft = b.w > 0 ? b.x : b.x + b.w;
			var aright = a.w > 0 ? a.x + a.w : a.x;
			var bright = b.w > 0 ? b.x + b.w : b.x;
			var ay = a.h > 0 ? a.y : a.y + a.h;
			var bbottom = b.h > 0 ? b.y : b.y + b.h;
			var atop = a.h > 0 ? a.y + a.h : a.y;
			var btop = b.h > 0 ? b.y + b.h : b.y;
			
			var left = Min(ax, bleft);
			var right = Max(aright, bright);

			var bottom = Min(ay, bbottom);
			var top = Max(atop, btop);

			// The result always has a non-negative size. For example, a = (0,0,2,2) and b =
			// (5,1,-1,3) give left 0, right 5, bottom 0 and top 4, so the result is (0,0,5,4).
			return new Rect2d(left, bottom, Max(right, left) - left, Max(top, bottom) - bottom);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Rect2d normalize() {
			var ret = this;
			// Moves the origin to the opposite edge so the covered area stays the same; y = 10 and
			// h = -4 become y = 6 and h = 4.
			if (h < 0) {
				ret.h = -h;
				ret.y = y + h;
			}
			if (w < 0) {
				ret.w = -w;
				ret.x = x + w;
			}
			return ret;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Point2d getTopLeft() {
			return new Point2d(x, y);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Vector2d getSize() {
			return new Vector2d(w, h);
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveOptimization)]
		public override string ToString() {
			var state = new RandomState(173113317u);
			var f = wc<String>(-1924824565 ^ (int)state.ctc(8, 1005589806u));
			// x, y, w and h are passed as format arguments 0 to 3, in that order.
			return string.Format(f, x, y, w, h);
		}
	}
}

/*
 * Maps the stimulus space (origin at the centre, y down, vertical range -1..1, horizontal range
 * +-aspect) onto the pixels of a pixel rectangle and back. The scale is half the rectangle's
 * height, so the vertical range fills the rectangle; the origin maps to the rectangle's centre.
 */
using System.Runtime.CompilerServices;

namespace core.vecmath {
	public class PxConverter {
		readonly double cx, cy, k;

		public PxConverter(Rect2d pixelRect) {
			cx = pixelRect.x + pixelRect.w / 2;
			cy = pixelRect.y + pixelRect.h / 2;
			k = pixelRect.h / 2;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Point2d toPx(Point2d s) {
			return new Point2d(cx + s.x * k, cy + s.y * k);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Point2d toS(Point2d px) {
			return new Point2d((px.x - cx) / k, (px.y - cy) / k);
		}

		public Rect2d toPx(Rect2d s) {
			var p = toPx(new Point2d(s.x, s.y));
			return new Rect2d(p.x, p.y, s.w * k, s.h * k);
		}

		public Rect2d toS(Rect2d px) {
			var p = toS(new Point2d(px.x, px.y));
			return new Rect2d(p.x, p.y, px.w / k, px.h / k);
		}
	}
}

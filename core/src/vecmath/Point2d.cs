/*
 * A point in a 2-D space (pixels or the normalized stimulus space) with public double components.
 * The conversions to and from System.Windows.Point are static operators, so code that only uses
 * the other members does not need the WPF assemblies.
 */
using System;
using System.Runtime.CompilerServices;

namespace core.vecmath {
	public struct Point2d {
		public double x, y;

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Point2d(double a, double b) {
			x = a;
			y = b;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static Point2d operator +(Point2d a, Vector2d b) {
			return new Point2d(a.x + b.x, a.y + b.y);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static explicit operator Point2d(Vector2d v) {
			return new Point2d(v.x, v.y);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static explicit operator Point2d(System.Windows.Point p) {
			return new Point2d(p.X, p.Y);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static explicit operator System.Windows.Point(Point2d p) {
			return new System.Windows.Point(p.x, p.y);
		}
	}
}

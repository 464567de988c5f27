/*
 * A 2-D vector with public double components. add, sub and mult return new vectors and leave the
 * receiver unchanged. The conversion from System.Windows.Size is a static operator, so code that
 * only uses the other members does not need the WPF assemblies.
 */
using System;
using System.Runtime.CompilerServices;

namespace core.vecmath {
	public struct Vector2d {
		public double x, y;

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Vector2d(double a, double b) {
			x = a;
			y = b;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Vector2d add(Vector2d v) {
			return new Vector2d(x + v.x, y + v.y);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Vector2d sub(Vector2d v) {
			return new Vector2d(x - v.x, y - v.y);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Vector2d mult(double s) {
			return new Vector2d(x * s, y * s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public double norm() {
			return Math.Sqrt(x * x + y * y);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public static explicit operator Vector2d(System.Windows.Size s) {
			return new Vector2d(s.Width, s.Height);
		}
	}
}

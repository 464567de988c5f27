/*
 * A point in 3-D space (millimetres in the eye tracker's coordinates) with public double components.
 */
using System;
using System.Runtime.CompilerServices;

namespace core.vecmath {
	public struct Point3d {
		public double x, y, z;

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Point3d(double a, double b, double c) {
			x = a;
			y = b;
			z = c;
		}

		/// <summary> The point moved back by v. </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Point3d sub(Vector3d v) {
			return new Point3d(x - v.x, y - v.y, z - v.z);
		}
	}
}

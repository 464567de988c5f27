/*
 * A 3-D vector with public double components. No method changes the receiver.
 */
using System;
using System.Runtime.CompilerServices;

namespace core.vecmath {
	public struct Vector3d {
		public double x, y, z;

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Vector3d(double a, double b, double c) {
			x = a;
			y = b;
			z = c;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public double normSqr() {
			return x * x + y * y + z * z;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public double norm() {
			return Math.Sqrt(normSqr());
		}

		/// <summary> Euclidean distance between the end points of this vector and v. </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public double dist(Vector3d v) {
			var dx = x - v.x;
			var dy = y - v.y;
			var dz = z - v.z;
			return Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public double dot(Vector3d v) {
			return x * v.x + y * v.y + z * v.z;
		}

		/// <summary> The point p moved by this vector. </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Point3d add(Point3d p) {
			return new Point3d(p.x + x, p.y + y, p.z + z);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Vector3d negate() {
			return new Vector3d(-x, -y, -z);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
		public Vector3d mult(double s) {
			return new Vector3d(x * s, y * s, z * s);
		}
	}
}

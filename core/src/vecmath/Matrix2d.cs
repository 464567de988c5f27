/*
 * A 2x2 matrix with public double elements in row-major order: (xx xy; yx yy).
 */
namespace core.vecmath {
	public struct Matrix2d {
		public double xx, xy, yx, yy;

		public Matrix2d(double a, double b, double c, double d) {
			xx = a;
			xy = b;
			yx = c;
			yy = d;
		}
	}
}

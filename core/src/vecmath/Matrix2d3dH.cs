/*
 * A 3x3 matrix that maps homogeneous 2-D coordinates (x, y, 1) to a 3-D point, with public double
 * elements in row-major order. The default value (all zero) is the error value of
 * StimulusFactory.createTransformationScreenToWorld.
 */
namespace core.vecmath {
	public struct Matrix2d3dH {
		public double m00, m01, m02, m10, m11, m12, m20, m21, m22;

		public Matrix2d3dH(double a00, double a01, double a02, double a10, double a11, double a12, double a20, double a21, double a22) {
			m00 = a00;
			m01 = a01;
			m02 = a02;
			m10 = a10;
			m11 = a11;
			m12 = a12;
			m20 = a20;
			m21 = a21;
			m22 = a22;
		}
	}
}

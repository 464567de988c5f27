/*
 * A point on an integer grid (pixels, heat-map cells) with public int components.
 */
namespace core.vecmath {
	public struct Point2i {
		public int x, y;

		public Point2i(int a, int b) {
			x = a;
			y = b;
		}
	}
}

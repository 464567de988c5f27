/*
 * A rectangle on an integer grid: origin (x, y) and signed size (w, h), as in Rect2d.
 */
namespace core.vecmath {
	public struct Rect2i {
		public int x, y, w, h;
	}
}

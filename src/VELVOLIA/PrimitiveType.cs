/*
 * Declares four primitive kinds: triangle and line lists and strips.
 */
namespace VELVOLIA
{
	public enum PrimitiveType {
		TriangleList,
		TriangleStrip,
		LineList,
		LineStrip
	}
}

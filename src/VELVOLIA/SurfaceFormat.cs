/*
 * Declares a surface format enumeration whose only member is Color.
 */
namespace VELVOLIA
{
	public enum SurfaceFormat {
		Color
	}
}

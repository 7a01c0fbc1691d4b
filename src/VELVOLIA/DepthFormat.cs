/*
 * Declares a depth format enumeration with one member, Depth24Stencil8.
 */
namespace VELVOLIA
{
	public enum DepthFormat {
		Depth24Stencil8
	}
}

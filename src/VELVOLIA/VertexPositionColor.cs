namespace VELVOLIA
{
	/// <summary>
	/// 16 bytes, as GraphicsDevice.DrawUserPrimitives reads it: three position floats, then the
	/// four colour bytes.
	/// </summary>
	public struct VertexPositionColor {
		public Vector3 Position;
		public Color Color;
	}
}

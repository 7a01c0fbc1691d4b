/*
 * Holds a color as four bytes, with named presets and a packed 32-bit form that keeps red in the
 * lowest byte and alpha in the highest.
 */
namespace VELVOLIA
{
	public struct Color {
		byte r, g, b, a;
		public byte R {
			get { return r;}
			set { r = value;}
		}
		public byte G {
			get { return g;}
			set { g = value;}
		}
		public byte B {
			get { return b;}
			set { b = value;}
		}
		public byte A {
			get { return a;}
			set { a = value;}
		}

		/// <summary>
		/// Each int is cast to byte, which in an unchecked context keeps only the low 8 bits, so
		/// 256 becomes 0 and 300 becomes 44.
		/// </summary>
		public Color (int pr, int pg, int pb, int pa)
		{
			r = (byte)pr;
			g = (byte)pg;
			b = (byte)pb;
			a = (byte)pa;
		}
		public static Color PaleGreen {
			get {
				return new Color (196,255,196,255);
			}
		}
		public static Color Red {
			get {
				return new Color (255,0,0,255);
			}
		}
		public static Color Green {
			get {
				return new Color(0,255,0,255);
			}
		}
		public static Color Blue {
			get {
				return new Color (0,0,255,255);
			}
		}
		/// <summary>
		/// Red (255,0,0,255) packs as 0xFF0000FF; the setter undoes this by taking one byte at a
		/// time from the low end.
		/// </summary>
		public uint PackedValue{ 
			get { 
				return ((((((uint)a << 8) | (uint)b) << 8) | (uint)g) <<8) | (uint)r;
				}

			set { 
				uint v = value;
				r = (byte)(v & 0xff);
				v >>= 8;
				g = (byte)(v & 0xff);
				v >>= 8;
				b = (byte)(v & 0xff);
				v >>= 8;
				a = (byte)(v & 0xff);
			}
		}
	}
}

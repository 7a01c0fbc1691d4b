/*
 * Creates a GL ES 2D texture object and fills it from a 24-bit uncompressed BMP file. The
 * constructor makes and binds the texture name first, and LoadTexture then reads and checks the
 * headers, reads the padded pixel rows, sets the filtering and wrapping, and uploads the pixels to
 * whatever texture is bound. Effect reads the public tex array to bind this texture for drawing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
namespace VELVOLIA {
    public class Texture2D {
        /// <summary>
        /// Holds values parsed from the headers; rowsize and bitsperpixel are filled only partly or
        /// not at all.
        /// </summary>
        private struct RPIbitmap {
            public int width;
            public int height;
            public int bitsperpixel;
            public int rowsize;
            public int imagesize;
            public byte[] imagedata;
        }
       
        
        private GraphicsDevice graphicsDevice;
        private string path;
        [DllImport("libGLESv2", EntryPoint = "glTexParameteri")] static extern void glTexParameteri(Int32 target, Int32 pname, Int32 param);
        [DllImport("libGLESv2", EntryPoint = "glTexImage2D")] static extern void glTexImage2D(Int32 target, Int32 level, Int32 internalformat, Int32 width, Int32 height, Int32 border, Int32 format, Int32 type, byte[] pixels);

        const uint GL_TEXTURE0 = 0x84c0;
        const Int32 GL_TEXTURE_2D = 0x0DE1;
        const Int32 GL_TEXTURE_MAG_FILTER = 0x2800;
        const Int32 GL_TEXTURE_MIN_FILTER = 0x2801;
        const Int32 GL_TEXTURE_WRAP_S = 0x2802;
        const Int32 GL_TEXTURE_WRAP_T = 0x2803;
        const Int32 GL_REPEAT = 0x2901;
        const Int32 GL_CLAMP_TO_EDGE = 0x812f;
        const Int32 GL_MIRRORED_REPEAT = 0x8370;
        const Int32 GL_NEAREST = 0x2600;
        const Int32 GL_LINEAR = 0x2601;
        const Int32 GL_RGB = 0x1907;
        const Int32 GL_UNSIGNED_BYTE = 0x1401;
        [DllImport("libGLESv2", EntryPoint = "glUniform1i")] static extern void glUniform1i(int location, int x);
        [DllImport("libGLESv2", EntryPoint = "glActiveTexture")] static extern void glActiveTexture(uint texture);
        [DllImport("libGLESv2", EntryPoint = "glBindTexture")] static extern void glBindTexture(uint target, uint texture);
        [DllImport("libGLESv2", EntryPoint = "glGenTextures")] static extern void glGenTextures(Int32 n, uint[] textures);
        /// <summary>
        /// One-element array because glGenTextures writes names into an array; Effect.SetTexture
        /// reads tex[0].
        /// </summary>
        public uint[] tex = new uint[1];            //texture object name


		/// <summary>
		/// The texture is bound before LoadTexture because glTexParameteri and glTexImage2D act on
		/// whatever texture is currently bound to GL_TEXTURE_2D. A failed load throws, but the
		/// generated texture name remains.
		/// </summary>
		public Texture2D(GraphicsDevice gd, string filePath) {
            graphicsDevice = gd;
            path = filePath;
            glActiveTexture(GL_TEXTURE0);
            glGenTextures(1, tex);       //set up texture data storage area
            glBindTexture(GL_TEXTURE_2D, tex[0]);
            if (!LoadTexture()) throw new InvalidDataException("Cannot load " + path + " as a 24-bit BMP file");
        }

        /**** Load texture into program, directly from the bmp data file ****/
        private int getint16(byte[] data, int offset)
        {
            // Gets a 16-bit int from byte array in intel little endian format
            return (data[offset+1] * 256) + data[offset];
        }

        /// <summary>
        /// Little-endian read. For example, bytes 36 00 00 00 give 54. If the top byte is 0x80 or
        /// more, default unchecked arithmetic wraps the result to a negative value, which the later
        /// width and height checks reject.
        /// </summary>
        private int getint32(byte[] data, int offset)
        {
            // Gets a 32-bit int from byte array in intel little endian format
            return (((data[offset+3] * 256) + data[offset+2]) * 256 + data[offset+1]) * 256 + data[offset];
        }

        private bool LoadTexture()
        {
            // This only works for 24-bit Windows BMP files, but it's fast and simple!!

            RPIbitmap bmp;                   // declare local structure for image data
            bmp.width = bmp.height = bmp.bitsperpixel = bmp.rowsize = bmp.imagesize = 0;
            bmp.imagedata = null;

            // FileMode.Open throws if the path does not exist; every early return closes the
            // reader.
            BinaryReader bfile = new BinaryReader(new FileStream(path, FileMode.Open));
            byte[] data = new byte[14];
            bfile.Read(data, 0, 14);
            Console.WriteLine("First two bytes as characters: " + Convert.ToChar(data[0]) + Convert.ToChar(data[1]));
            if (data[0] != 'B' || data[1] != 'M')
            {
                Console.WriteLine("ERROR: This is not a BMP file");
                bfile.Close();
                return false;
            }
            // These come from the 14-byte file header: the total size at byte 2 and the pixel data
            // offset at byte 10.
            int filesize = getint32(data, 2);
            Console.WriteLine("File size is " + filesize + " bytes");
            int offset = getint32(data, 10);        // Offset to start of pixel data
            Console.WriteLine("Offset to pixel data is " + offset + " bytes");

            byte[] headsize = new byte[4];
            bfile.Read(headsize, 0, 4);
            int headersize = getint32(headsize, 0);
            Console.WriteLine("Header size is " + headersize + " (40 means BITMAPINFOHEADER)");
            // Rejects headers smaller than the 40-byte info header, the 64-byte variant, and any
            // header longer than the bytes left in the file, so the read below never goes past the
            // end.
            if ((headersize < 40) || (headersize == 64)     // 64 is a special OpenGL thing
                || (headersize - 4 > bfile.BaseStream.Length - bfile.BaseStream.Position))
            {
                Console.WriteLine("ERROR: Cannot process this kind of BMP file");
                bfile.Close();
                return false;
            }

            byte[] imageinfo = new byte[headersize-4];      // Already read 4 bytes
            bfile.Read(imageinfo, 0, headersize-4);

            // The size field was already read, so imageinfo index 0 is file byte 18 and index 16
            // is the image size field at header byte 20. A zero or negative height, which marks
            // rows stored top-down, fails the check below.
            bmp.width = getint32(imageinfo, 0);
            bmp.height = getint32(imageinfo, 4);
            Console.WriteLine("Width is " + bmp.width + ", Height is " + bmp.height);

            bmp.imagesize = getint32(imageinfo, 16);
            Console.WriteLine("Image size is " + bmp.imagesize + " bytes");

            bfile.BaseStream.Seek(offset, SeekOrigin.Begin);
            // 24-bit rows are padded to 4 bytes, matching the default GL unpack alignment
            long remaining = bfile.BaseStream.Length - bfile.BaseStream.Position;
            // Rounds 3 bytes per pixel up to a multiple of 4. For example, width 5 gives 15, plus
            // 3 is 18, and masking the low bits gives 16. Dividing remaining by height avoids
            // overflow when the row size is checked against the data left in the file.
            long rowbytes = (((long)bmp.width * 3) + 3) & ~3L;
            if (bmp.width <= 0 || bmp.height <= 0 || rowbytes > remaining / bmp.height)
            {
                Console.WriteLine("ERROR: Image dimensions do not match the BMP file");
                bfile.Close();
                return false;
            }
            long needed = rowbytes * bmp.height;
            bmp.rowsize = (int)rowbytes;
            // The header's image size is used only if it lies between the padded total and the
            // bytes remaining; otherwise needed is used. For example, width 5 and height 2 give 16
            // times 2, which is 32 bytes.
            if (bmp.imagesize < needed || bmp.imagesize > remaining)
            {
                bmp.imagesize = (int)needed;
            }

            bmp.imagedata = new byte[bmp.imagesize];        // Allocate data space
            bfile.Read(bmp.imagedata, 0, bmp.imagesize);
            Console.WriteLine("Read image data");
            bfile.Close();

            // Texture properties
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_S, GL_CLAMP_TO_EDGE);
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_T, GL_CLAMP_TO_EDGE);
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, GL_LINEAR);
            glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAG_FILTER, GL_LINEAR);

            // Specify image data
            glTexImage2D(GL_TEXTURE_2D, 0, GL_RGB, bmp.width, bmp.height, 0, GL_RGB, GL_UNSIGNED_BYTE, bmp.imagedata);

            return true;     // OK!
        }//end of LoadTexture

    }//end of class
}

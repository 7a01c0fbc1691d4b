using System;
using System.IO;
using System.Runtime.InteropServices;
using VELVOLIA;
using Xunit;

namespace VELVOLIA.Tests
{
	/// <summary>
	/// The tests' one running game: Game1 run as Program runs it, calling Exit in its first
	/// Update. Once Game1 has drawn its first frame, Draw reads that frame back and makes the
	/// checks that need the window's GL context, keeping what they read for the tests.
	/// </summary>
	public class WindowGame : TestGame.Game1
	{
		[DllImport("libGLESv2")]
		private static extern void glReadPixels (int x, int y, int width, int height, uint format, uint type, byte[] pixels);
		[DllImport("libGLESv2")]
		private static extern void glGenFramebuffers (int n, out uint framebuffers);
		[DllImport("libGLESv2")]
		private static extern void glBindFramebuffer (uint target, uint framebuffer);
		[DllImport("libGLESv2")]
		private static extern void glFramebufferTexture2D (uint target, uint attachment, uint textarget, uint texture, int level);
		[DllImport("libGLESv2")]
		private static extern uint glCheckFramebufferStatus (uint target);
		[DllImport("libGLESv2")]
		private static extern void glGetIntegerv (uint pname, out uint data);
		[DllImport("libGLESv2")]
		private static extern void glUseProgram (uint program);
		[DllImport("libGLESv2")]
		private static extern byte glIsProgram (uint program);
		[DllImport("libGLESv2")]
		private static extern byte glIsBuffer (uint buffer);

		const uint GL_FRAMEBUFFER=0x8D40;
		const uint GL_COLOR_ATTACHMENT0=0x8CE0;
		const uint GL_FRAMEBUFFER_COMPLETE=0x8CD5;
		const uint GL_TEXTURE_2D=0x0DE1;
		const uint GL_RGBA=0x1908;
		const uint GL_UNSIGNED_BYTE=0x1401;
		const uint GL_CURRENT_PROGRAM=0x8B8D;
		const uint GL_ARRAY_BUFFER_BINDING=0x8894;

		public int updates, draws, updatesbeforedraw;
		public byte[] trianglecentre, corner;
		public byte[] bmpdata = new byte[24], bmptexture;
		public Exception notbmperror;
		public byte programleft, bufferleft;
		public byte[] offsetdrawn, offsetskipped, strip, linelist, linestrip;

		public WindowGame(){ Run(); }

		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if(++updates == 1) Exit();
		}

		protected override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			if(++draws > 1) return;
			updatesbeforedraw = updates;
			// The triangle's centroid, a third of the way up from its base, and a corner.
			trianglecentre = Read(400, 333, 1, 1);
			corner = Read(0, 0, 1, 1);

			// A 3x2 24-bit BMP: rows of 9 bytes padded to 12, bottom row first.
			for(int i = 0; i < bmpdata.Length; i++) bmpdata[i] = (byte)(i * 10 + 5);
			byte[] bmp = new byte[54 + bmpdata.Length];
			bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
			BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
			bmp[10] = 54; bmp[14] = 40; bmp[18] = 3; bmp[22] = 2; bmp[26] = 1; bmp[28] = 24; bmp[34] = (byte)bmpdata.Length;
			bmpdata.CopyTo(bmp, 54);
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, bmp);
			bmptexture = ReadTexture(new Texture2D(GraphicsDevice, path), 3, 2);
			File.WriteAllText(path, "not a bitmap");
			notbmperror = Record.Exception(() => new Texture2D(GraphicsDevice, path));
			File.Delete(path);

			// Red over the lower-left quarter (0 to 2), blue over the upper-right quarter (3 to 5).
			VertexPositionColor[] quarters = Vertices(Color.Red, -1, -1, 0, -1, -1, 0, 0, 0, 1, 0, 0, 1);
			for(int i = 3; i < 6; i++) quarters[i].Color = Color.Blue;
			GraphicsDevice.Clear(Color.PaleGreen);
			GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, quarters, 3, 1);
			offsetdrawn = Read(500, 500, 1, 1);
			offsetskipped = Read(100, 100, 1, 1);

			// A square in strip order: lower left, lower right, upper left, upper right.
			VertexPositionColor[] square = Vertices(Color.Blue, -0.5f, -0.5f, 0.5f, -0.5f, -0.5f, 0.5f, 0.5f, 0.5f);
			GraphicsDevice.Clear(Color.PaleGreen);
			GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, square, 0, 2);
			strip = Read(500, 500, 1, 1);
			// The square's top edge is the second line of the list and the last of the strip; each
			// check reads the three rows about it.
			GraphicsDevice.Clear(Color.PaleGreen);
			GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, square, 0, 2);
			linelist = Read(400, 599, 1, 3);
			GraphicsDevice.Clear(Color.PaleGreen);
			GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, square, 0, 3);
			linestrip = Read(400, 599, 1, 3);
			// The last draw's program and buffer, once its program is no longer in use.
			uint program, buffer;
			glGetIntegerv(GL_CURRENT_PROGRAM, out program);
			glGetIntegerv(GL_ARRAY_BUFFER_BINDING, out buffer);
			glUseProgram(0);
			programleft = glIsProgram(program);
			bufferleft = glIsBuffer(buffer);
		}

		static VertexPositionColor[] Vertices(Color color, params float[] xy)
		{
			VertexPositionColor[] vertices = new VertexPositionColor[xy.Length / 2];
			for(int i = 0; i < xy.Length / 2; i++)
			{
				vertices[i].Position = new Vector3(xy[2 * i], xy[2 * i + 1], 0f);
				vertices[i].Color = color;
			}
			return vertices;
		}

		static byte[] Read(int x, int y, int width, int height)
		{
			byte[] pixels = new byte[width * height * 4];
			glReadPixels(x, y, width, height, GL_RGBA, GL_UNSIGNED_BYTE, pixels);
			return pixels;
		}

		/// <summary>
		/// The texture's pixels through a framebuffer, or null when it has no image to attach.
		/// </summary>
		static byte[] ReadTexture(Texture2D texture, int width, int height)
		{
			uint framebuffer;
			glGenFramebuffers(1, out framebuffer);
			glBindFramebuffer(GL_FRAMEBUFFER, framebuffer);
			glFramebufferTexture2D(GL_FRAMEBUFFER, GL_COLOR_ATTACHMENT0, GL_TEXTURE_2D, texture.tex[0], 0);
			byte[] pixels = glCheckFramebufferStatus(GL_FRAMEBUFFER) == GL_FRAMEBUFFER_COMPLETE ? Read(0, 0, width, height) : null;
			glBindFramebuffer(GL_FRAMEBUFFER, 0);
			return pixels;
		}
	}

	public class WindowTests : IClassFixture<WindowGame>
	{
		static readonly byte[] palegreen = { 196, 255, 196, 255 };
		static readonly byte[] blue = { 0, 0, 255, 255 };
		WindowGame game;

		public WindowTests(WindowGame fixture){ game = fixture; }

		[Fact]
		public void TestGameClearsPaleGreenAndDrawsTheColouredTriangle()
		{
			Assert.Equal(palegreen, game.corner);
			// Red, green and blue meet in equal parts at the centroid.
			for(int c = 0; c < 3; c++) Assert.InRange(game.trianglecentre[c], 70, 100);
		}

		[Fact]
		public void ExitInTheFirstUpdateEndsRunAfterThatFrame()
		{
			// A late first frame may add catch-up Updates before its Draw, but none may follow it.
			Assert.Equal(game.updatesbeforedraw, game.updates);
			Assert.Equal(1, game.draws);
		}

		[Fact]
		public void Texture2DHoldsTheBmpPixelForPixelAndRefusesOtherFiles()
		{
			Assert.NotNull(game.bmptexture);
			for(int y = 0; y < 2; y++)
				for(int x = 0; x < 3; x++)
					for(int c = 0; c < 3; c++)
						Assert.Equal(game.bmpdata[y * 12 + x * 3 + c], game.bmptexture[(y * 3 + x) * 4 + c]);
			Assert.IsType<InvalidDataException>(game.notbmperror);
		}

		[Fact]
		public void DrawUserPrimitivesDrawsEachModesVertexCountFromTheOffset()
		{
			Assert.Equal(blue, game.offsetdrawn);
			Assert.Equal(palegreen, game.offsetskipped);
			Assert.Equal(blue, game.strip);
			Assert.Contains(blue[2], new byte[] { game.linelist[2], game.linelist[6], game.linelist[10] });
			Assert.Contains(blue[2], new byte[] { game.linestrip[2], game.linestrip[6], game.linestrip[10] });
		}

		[Fact]
		public void DrawUserPrimitivesReleasesItsBufferAndProgram()
		{
			Assert.Equal(0, game.programleft);
			Assert.Equal(0, game.bufferleft);
		}
	}
}

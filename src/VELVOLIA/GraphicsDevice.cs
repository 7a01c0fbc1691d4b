/*
 * Wraps OpenGL ES 2 calls from libGLESv2 to clear the screen and draw arrays of vertices. Clear
 * sets the clear color from a Color and clears the color buffer. DrawUserPrimitives does all of
 * its work in one call: it copies the vertices into a new buffer object, compiles and links a
 * fixed pair of shaders, binds the position and color attributes at a 16-byte stride, draws, and
 * then deletes the buffer and program. The program fields are filled in only during that call.
 */
using System;
using System.Runtime.InteropServices;

namespace VELVOLIA {
	public class GraphicsDevice {
		[DllImport("libGLESv2")]
		private static extern void glClear (uint mask);
		[DllImport("libGLESv2")]
		private static extern void glClearColor (float red, float green, float blue, float alpha); 

		//Shaders
		[DllImport("libGLESv2")]
		private static extern IntPtr glCreateShader (uint type);
		[DllImport("libGLESv2")]
		private static extern void glShaderSource (IntPtr shader, int count, String[] source_string, int[] length);
		[DllImport("libGLESv2")]
		private static extern void glCompileShader (IntPtr shader);
		[DllImport("libGLESv2", EntryPoint = "glGetShaderiv")]
		private static extern void glGetShaderiv(IntPtr shader, uint pname, out int x_params);
		[DllImport("libGLESv2")]
		private static extern void glGetShaderInfoLog (IntPtr shader, int bufsize, out int length, byte[] infolog);
		[DllImport("libGLESv2")]
		private static extern void glDeleteShader (IntPtr shader);


		[DllImport("libGLESv2")]
		private static extern IntPtr glCreateProgram ();
		[DllImport("libGLESv2")]
		private static extern void glAttachShader (IntPtr program, IntPtr shader);
		[DllImport("libGLESv2")]
		private static extern void glLinkProgram (IntPtr program);
		[DllImport("libGLESv2")]
		private static extern void glGetProgramiv (IntPtr program, uint pname, out int x_params);
		[DllImport("libGLESv2")]
		private static extern void glDeleteProgram (IntPtr program);

		[DllImport("libGLESv2")]
		private static extern int glGetAttribLocation (IntPtr program, String name);

		/// <summary>
		/// Set anew by each DrawUserPrimitives call; the program they refer to is deleted before
		/// that call returns.
		/// </summary>
		IntPtr programObject;
		uint vertLoc;
		int attribute_v_color;



		const char GL_FALSE = '\0';
		const char GL_TRUE = '\x01';
		const uint GL_FRAGMENT_SHADER=0x8B30;
		const uint GL_VERTEX_SHADER=0x8B31;
		const uint GL_LINK_STATUS=0x8B82;
		const uint GL_COMPILE_STATUS=0x8B81;
		const uint GL_INFO_LOG_LENGTH=0x8B84;
		const uint GL_SHADER_SOURCE_LENGTH=0x8B88;
		const uint GL_SHADER_COMPILER=0x8DFA;
		const uint GL_ARRAY_BUFFER		=0x8892;
		const uint GL_STATIC_DRAW=0x88E4;

		const uint GL_FLOAT=0x1406;
		const uint GL_BYTE=0x1400;
		const uint GL_UNSIGNED_BYTE=0x1401;
		const uint GL_TRIANGLES=0x0004;
		const uint GL_TRIANGLE_STRIP=0x0005;
		const uint GL_LINES=0x0001;
		const uint GL_LINE_STRIP=0x0003;
		const uint GL_COLOR_BUFFER_BIT=0x00004000;

		[DllImport("libGLESv2")]
		private static extern void glUseProgram (IntPtr program);

		/// <summary>
		/// All four overloads bind the same native glVertexAttribPointer. The int last argument is
		/// a byte offset into the bound array buffer, while the float[] form passes client memory.
		/// </summary>
		[DllImport("libGLESv2", EntryPoint = "glVertexAttribPointer")]
		private static extern void glVertexAttribPointer (uint indx, int size, uint type, char normalized, int stride, int ptr);
		[DllImport("libGLESv2", EntryPoint = "glVertexAttribPointer")]
		private static extern void glVertexAttribPointer (uint indx, int size, uint type, char normalized, int stride, float[] ptr);

		[DllImport("libGLESv2", EntryPoint = "glVertexAttribPointer")]
		private static extern void glVertexAttribPointer (int indx, int size, uint type, char normalized, int stride, int ptr);
		[DllImport("libGLESv2", EntryPoint = "glVertexAttribPointer")]
		private static extern void glVertexAttribPointer (int indx, int size, uint type, char normalized, int stride, float[] ptr);

		[DllImport("libGLESv2")]
		private static extern void glEnableVertexAttribArray (uint index);
		[DllImport("libGLESv2")]
		private static extern void glDrawArrays (uint mode, int first, int count);  

		//For vertex buffer objects
		[DllImport("libGLESv2")]
		private static extern void glGenBuffers (int n, out  IntPtr buffers);
		[DllImport("libGLESv2")]
		private static extern void glBindBuffer (uint target, IntPtr buffer);
		[DllImport("libGLESv2")]
		private static extern void glBufferData (uint target, int size, IntPtr data, uint usage);
		[DllImport("libGLESv2")]
		private static extern void glDeleteBuffers (int n, ref IntPtr buffers);



		internal GraphicsDevice(bool iswin,int prefwidth,int prefheight,SurfaceFormat prefbackbufferformat,DepthFormat prefdepthstencilformat,GameWindow gamewin)
		{
			bool windowed = iswin;
			int width = iswin ? prefwidth : 0;
			int height = iswin ? prefheight : 0;
		 	SurfaceFormat pbl = prefbackbufferformat;

			DepthFormat pdf = prefdepthstencilformat;


			IntPtr win = gamewin.Handle;
		}
		public void Clear(Color color)
		{
			System.Console.WriteLine("Clearing Color");
			// Scales each byte into the 0..1 range that GL expects, so PaleGreen's 196 becomes
			// about 0.769.
			float red = color.R / 255f;
			float green = color.G / 255f;
			float blue = color.B / 255f;
			float alpha = color.A / 255f;

			// glClearColor only sets state; glClear with the color-buffer bit does the actual
			// clearing.
			glClearColor(red, green, blue, alpha );
			glClear (GL_COLOR_BUFFER_BIT);
		}


		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertices, int vertexOffset, int primitiveCount) 
		{


			System.Console.WriteLine("PrimitiveType is " + primitiveType.ToString());


			int count = 0;
			uint type = 0;

			// Matches on the enum's name to choose the GL mode and turn a primitive count into a
			// vertex count. One triangle in a list is 3 vertices, a strip of n triangles needs
			// n+2, n separate lines need 2n, and a line strip of n segments needs n+1. Any other
			// name leaves count at 0, so nothing is drawn.
			if (primitiveType.ToString() == "TriangleList") {
				count = primitiveCount * 3;
				type = GL_TRIANGLES;
				System.Console.WriteLine ("type = " + type);
			} else if (primitiveType.ToString() == "TriangleStrip") {
				count = primitiveCount + 2;
				type = GL_TRIANGLE_STRIP;
			} else if (primitiveType.ToString() == "LineList") {
				count = primitiveCount * 2;
				type = GL_LINES;
			} else if (primitiveType.ToString() == "LineStrip") {
				count = primitiveCount + 1;
				type = GL_LINE_STRIP;
			}

			System.Console.WriteLine ("count = " + count);



			IntPtr gl_buffer;


	
			// Pinning keeps the array in place while its address is passed to glBufferData. The
			// pin can be released right afterwards because glBufferData copies the data into the
			// GL buffer.
			var handle = System.Runtime.InteropServices.GCHandle.Alloc(vertices, System.Runtime.InteropServices.GCHandleType.Pinned);
			var ipointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(vertices, 0);

			// Each call creates a new buffer, program and shader pair, and releases them once it
			// has drawn.
			glGenBuffers (1, out gl_buffer);
			glBindBuffer (GL_ARRAY_BUFFER, gl_buffer);
			// Copies elements 0 to vertexOffset+count-1 at the 16-byte stride, e.g. 3 vertices from
			// offset 0 make 48 bytes.
			glBufferData (GL_ARRAY_BUFFER, (vertexOffset + count) * 16, ipointer, GL_STATIC_DRAW);
			handle.Free ();


			// The vertex shader passes the position through unchanged and forwards the vertex
			// color to the fragment shader as f_color.
			string vertexShaderstring =  
				"attribute vec4 vertPosition;\n" +
				"attribute vec4 v_color;" +

				"varying vec4 f_color;" + 

				"void main()\n" +
				"{\n" +
				"   gl_Position = vertPosition;\n" +
				"   f_color = v_color;" +

				"}\n";

			// Alpha is forced to 1.0, so a vertex color's alpha never affects the output.
			string fragmentShaderstring =
				"precision mediump float;\n" +
				"varying vec4 f_color;" +

				"void main()\n" +
				"{\n" +
				"  gl_FragColor =  vec4(f_color.x, f_color.y, f_color.z, 1.0);\n" +
				"}\n";


			int vstat;
			IntPtr vertexShader = glCreateShader(GL_VERTEX_SHADER);
			System.Console.WriteLine("vs =" + vertexShader);
			// The length array gives the source string's length, so GL does not need a terminator
			// to find the end.
			glShaderSource(vertexShader, 1, new string[1]{vertexShaderstring}, new int[] { vertexShaderstring.Length});
			System.Console.WriteLine(vertexShaderstring);
			glCompileShader(vertexShader);
			glGetShaderiv(vertexShader, GL_COMPILE_STATUS, out vstat);
			System.Console.WriteLine( "status = "+vstat);
			// A status of 0 means compilation failed. The info log is printed (at most 1000 bytes
			// are read), then the shader is deleted and the call throws.
			if (vstat == 0) 
			{ 
				Console.WriteLine ("Failed to create a vertex shader.\n");
				int length;
				glGetShaderiv (vertexShader, GL_INFO_LOG_LENGTH, out length);
				byte[] infolog = new byte[1000];
				glGetShaderInfoLog (vertexShader, 1000, out length, infolog);
				for (int i=0; i < length; i++) {
					char c = Convert.ToChar (infolog [i]);
					System.Console.Write (c.ToString ());
				}
				System.Console.WriteLine ();
				System.Console.WriteLine ("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
				glDeleteShader (vertexShader); 
				throw new InvalidOperationException ("Failed to create a vertex shader.");
			}

			IntPtr fragmentShader = glCreateShader(GL_FRAGMENT_SHADER);
			System.Console.WriteLine("fs =" + fragmentShader);
			glShaderSource(fragmentShader, 1, new string[1]{fragmentShaderstring}, new int[] { fragmentShaderstring.Length});
			glCompileShader(fragmentShader);

			glGetShaderiv (fragmentShader, GL_COMPILE_STATUS, out vstat);
			// On failure both shaders are deleted, because the vertex shader was already created
			// and compiled.
			if (vstat == 0) 
			{ Console.WriteLine ("Failed to create a fragment shader.\n");
				glDeleteShader (vertexShader);
				glDeleteShader (fragmentShader);
				throw new InvalidOperationException ("Failed to create a fragment shader.");
			}

			IntPtr shaderProgram = glCreateProgram();
			System.Console.WriteLine("po =" + shaderProgram);

			if (shaderProgram == IntPtr.Zero) //equivalent of NULL
			{ Console.WriteLine("Failed to create a program.\n");}

			glAttachShader(shaderProgram, vertexShader);
			glAttachShader(shaderProgram, fragmentShader);

			glLinkProgram(shaderProgram);


			// A link status of 0 means linking failed; the program and both shaders are deleted
			// before throwing.
			glGetProgramiv(shaderProgram, GL_LINK_STATUS, out vstat);
			if (vstat == 0)
			{
				Console.WriteLine("Failed to link program.\n");

				glDeleteProgram(shaderProgram);
				glDeleteShader(vertexShader);
				glDeleteShader(fragmentShader);
				throw new InvalidOperationException("Failed to link program.");
			}


			// Deleting the shaders after a successful link is allowed: GL keeps them while they
			// are attached to the program and frees them with it.
			glDeleteShader(vertexShader);
			glDeleteShader(fragmentShader);



			// Attribute locations are assigned when the program is linked, so they are looked up
			// only after linking.
			attribute_v_color = glGetAttribLocation (shaderProgram, "v_color");

			programObject = shaderProgram;

			vertLoc = (uint)glGetAttribLocation (programObject, "vertPosition");





			// The program must be current and the buffer bound before glVertexAttribPointer,
			// because each pointer call records the array buffer that is bound at that moment.
			glUseProgram (programObject);

			glBindBuffer (GL_ARRAY_BUFFER, gl_buffer);


			// Position: 3 floats at byte offset 0 of each 16-byte vertex, filling bytes 0 to 11.
			glVertexAttribPointer (vertLoc, 3, GL_FLOAT, GL_FALSE, 16, 0);
			glEnableVertexAttribArray (vertLoc);



			// Color: 4 unsigned bytes at offset 12, normalized so that 255 reads as 1.0 in the
			// shader.
			glVertexAttribPointer (attribute_v_color, 4, GL_UNSIGNED_BYTE, GL_TRUE, 16, 12);
			glEnableVertexAttribArray ((uint)attribute_v_color);


			// The upload starts at array element 0, so vertexOffset is the first vertex drawn.
			glDrawArrays (type, vertexOffset, count);
			// GL frees the program once the next draw's program replaces it.
			glDeleteBuffers (1, ref gl_buffer);
			glDeleteProgram (programObject);



		}
	}
}

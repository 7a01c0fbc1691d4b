/*
 * Compiles a GLSL vertex and fragment shader pair from text files into one linked GL ES program,
 * looks up its vertex attribute locations and hands them to the GraphicsDevice, and then sets
 * uniforms and textures on that program. Construction does all the compiling and linking and
 * throws if either shader or the link fails. Apply must come before SetParameters and SetTexture
 * each frame, because GL uniform calls act on the program currently in use. SetTexture reads the
 * sampler location that the texture overload of SetParameters last stored in texUnitLoc.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
namespace VELVOLIA
{
    public class Effect
    {
        /// <summary>
        /// World, View and Projection are plain storage: setting them sends nothing to GL, and
        /// matrices reach the shader only through SetParameters.
        /// </summary>
        private Matrix world;
        public Matrix World
        {
            get
            {
                return world;
            }
            set
            {
                world = value;
            }
        }
        private Matrix view;
        public Matrix View
        {
            get
            {
                return view;
            }
            set
            {
                view = value;
            }
        }

        private Matrix projection;
        public Matrix Projection
        {
            get
            {
                return projection;
            }
            set
            {
                projection = value;
            }
        }

        /// <summary>
        /// Starts false, and no code in this class reads it; it only keeps what a caller sets.
        /// </summary>
        private bool vertexcolorenabled = false;
        public bool VertexColorEnabled
        {
            get
            {
                return vertexcolorenabled;
            }
            set
            {
                vertexcolorenabled = value;
            }
        }
        /// <summary>
        /// Linked program handle, set once at the end of a successful constructor and passed to
        /// glUseProgram in Apply.
        /// </summary>
        nint programObject;
        /// <summary>
        /// Attribute locations from glGetAttribLocation; GL returns -1 for a name the linked
        /// program does not use as an active attribute, and that -1 is passed on to the device
        /// unchanged.
        /// </summary>
        int attribute_v_position;
        int attribute_v_normal;
        int attribute_v_texcoord;
        int attribute_v_color;
        int mvpLoc;
        int worldLoc;
        int viewLoc;
        int projLoc;
        int texcoordLoc;
        /// <summary>
        /// matrixLoc and texUnitLoc are overwritten on every SetParameters call, so each holds only
        /// the most recent lookup.
        /// </summary>
        int texUnitLoc;
        int matrixLoc;
        GraphicsDevice gd;
        /// <summary>
        /// Each binding calls the named function in the native libGLESv2 library directly, with no
        /// wrapping or error checking; GL errors are not queried anywhere in this class.
        /// </summary>
        [DllImport("libGLESv2", EntryPoint = "glClear")] static extern void glClear(uint mask);
        [DllImport("libGLESv2", EntryPoint = "glClearColor")] static extern void glClearColor(float red, float green, float blue, float alpha);
        [DllImport("libGLESv2", EntryPoint = "glCreateShader")] static extern nint glCreateShader(uint type);
        [DllImport("libGLESv2", EntryPoint = "glShaderSource")] static extern void glShaderSource(nint shader, int count, string[] source_string, int[] length);
        [DllImport("libGLESv2", EntryPoint = "glCompileShader")] static extern void glCompileShader(nint shader);
        [DllImport("libGLESv2", EntryPoint = "glGetShaderiv")] static extern void glGetShaderiv(nint shader, uint pname, out int x_params);
        [DllImport("libGLESv2", EntryPoint = "glGetShaderInfoLog")] static extern void glGetShaderInfoLog(nint shader, int bufsize, out int length, byte[] infolog);
        [DllImport("libGLESv2", EntryPoint = "glDeleteShader")] static extern void glDeleteShader(nint shader);
        [DllImport("libGLESv2", EntryPoint = "glCreateProgram")] static extern nint glCreateProgram();
        [DllImport("libGLESv2", EntryPoint = "glAttachShader")] static extern void glAttachShader(nint program, nint  shader);
        [DllImport("libGLESv2", EntryPoint = "glLinkProgram")] static extern void glLinkProgram(nint program);
        [DllImport("libGLESv2", EntryPoint = "glGetProgramiv")] static extern void glGetProgramiv(nint program, uint pname, out int x_params);
        [DllImport("libGLESv2", EntryPoint = "glDeleteProgram")] static extern void glDeleteProgram(nint program);
        [DllImport("libGLESv2", EntryPoint = "glGetAttribLocation")] static extern int glGetAttribLocation(nint program, string name);
        [DllImport("libGLESv2", EntryPoint = "glUseProgram")] static extern void glUseProgram(nint program);
        /// <summary>
        /// Four overloads share one entry point: an int last argument is a byte offset into the
        /// bound GL_ARRAY_BUFFER, and a float[] passes a client-side array.
        /// </summary>
        [DllImport("libGLESv2", EntryPoint = "glVertexAttribPointer")] static extern void glVertexAttribPointer(uint indx, int size, uint type, char normalized, int stride, int ptr);
        [DllImport("libGLESv2", EntryPoint = "glVertexAttribPointer")] static extern void glVertexAttribPointer(uint indx, int size, uint type, char normalized, int stride, float[] ptr);
        [DllImport("libGLESv2", EntryPoint = "glVertexAttribPointer")] static extern void glVertexAttribPointer(int indx, int size, uint type, char normalized, int stride, int ptr);
        [DllImport("libGLESv2", EntryPoint = "glVertexAttribPointer")] static extern void glVertexAttribPointer(int indx, int size, uint type, char normalized, int stride, float[] ptr);
        [DllImport("libGLESv2", EntryPoint = "glEnableVertexAttribArray")] static extern void glEnableVertexAttribArray(uint index);
        [DllImport("libGLESv2", EntryPoint = "glDrawArrays")] static extern void glDrawArrays(uint mode, int first, int count);
        [DllImport("libGLESv2", EntryPoint = "glGenBuffers")] static extern void glGenBuffers(int n, out nint buffers);
        [DllImport("libGLESv2", EntryPoint = "glBindBuffer")] static extern void glBindBuffer(uint target, nint buffer);
        [DllImport("libGLESv2", EntryPoint = "glBufferData")] static extern void glBufferData(uint target, int size, nint data, uint usage);
        [DllImport("libGLESv2", EntryPoint = "glDrawElements")] static extern void glDrawElements(uint mode, int count, uint type, byte[] indices);
        [DllImport("libGLESv2", EntryPoint = "glGetUniformLocation")] static extern int glGetUniformLocation(nint program, string name);
        /// <summary>
        /// The Matrix is passed by reference, so GL reads 16 floats starting at its address, with
        /// transpose set to false.
        /// </summary>
        [DllImport("libGLESv2", EntryPoint = "glUniformMatrix4fv")] static extern void glUniformMatrix4fv(int location, int count, char transpose, ref Matrix value);
        [DllImport("libGLESv2", EntryPoint = "glEnable")] static extern void glEnable(uint cap);
        [DllImport("libGLESv2", EntryPoint = "glDepthFunc")] static extern void glDepthFunc(uint func);
        [DllImport("libGLESv2", EntryPoint = "glDisable")] static extern void glDisable(uint cap);
        [DllImport("libGLESv2", EntryPoint = "glDisableVertexAttribArray")] static extern void glDisableVertexAttribArray(int index);
        [DllImport("libGLESv2", EntryPoint = "glUniform1i")] static extern void glUniform1i(int location, int x);
        [DllImport("libGLESv2", EntryPoint = "glActiveTexture")] static extern void glActiveTexture(uint texture);
        [DllImport("libGLESv2", EntryPoint = "glBindTexture")] static extern void glBindTexture(uint target, uint texture);
        /// <summary>
        /// Under the default ANSI marshalling a char goes out as one byte, which matches GL's
        /// one-byte boolean; comparing these against the int status values works because char
        /// widens to int.
        /// </summary>
        const char GL_FALSE = (char)0;
        const char GL_TRUE = (char)1;
        const uint GL_FRAGMENT_SHADER = 0x8b30;
        const uint GL_VERTEX_SHADER = 0x8b31;
        const uint GL_LINK_STATUS = 0x8b82;
        const uint GL_COMPILE_STATUS = 0x8b81;
        const uint GL_INFO_LOG_LENGTH = 0x8b84;
        const uint GL_SHADER_SOURCE_LENGTH = 0x8b88;
        const uint GL_SHADER_COMPILER = 0x8dfa;
        const uint GL_ARRAY_BUFFER = 0x8892;
        const uint GL_STATIC_DRAW = 0x88E4;
        /* Data types */
        const uint GL_FLOAT = 0x1406;
        const uint GL_BYTE = 0x1400;
        const uint GL_UNSIGNED_BYTE = 0x1401;
        /* Primitives */
        const uint GL_TRIANGLES = 0x0004;
        const uint GL_TRIANGLE_STRIP = 0x0005;
        const uint GL_LINES = 0x0001;
        const uint GL_LINE_STRIP = 0x0003;
        /* Rasterization */
        const uint GL_DEPTH_TEST = 0x0B71;
        const uint GL_LESS = 0x0201;
        const int GL_TEXTURE_2D = 0x0DE1;
        const uint GL_TEXTURE0 = 0x84c0;
        /// <summary>
        /// Shader names are file stems: "basic" reads "./basic.txt" relative to the working
        /// directory. A compile or link failure is logged, and throws once the failed objects are
        /// deleted.
        /// </summary>
        public Effect(GraphicsDevice dev, string VertexShader, string PixelShader)
        {
            System.Console.WriteLine("//////////////Effect Constructor//////////////////");
            gd = dev;
            // Names are joined as "./" + name + ".txt", so "basic" reads basic.txt from the
            // working directory; File.ReadAllText throws before any GL object exists if a file is
            // missing.
            String vss = File.ReadAllText("./" + VertexShader + ".txt");
            String pss = File.ReadAllText("./" + PixelShader + ".txt");
            /* Vertex shader */
            int rc;
            nint vs = glCreateShader(GL_VERTEX_SHADER);
            System.Console.WriteLine("vs =" + vs);
            // An explicit length array means GL uses exactly vss.Length characters and does not
            // look for a terminator.
            glShaderSource(vs, 1, new string[] { vss }, new int[] { vss.Length });
            System.Console.WriteLine(vss);
            glCompileShader(vs);
            // rc receives 0 for a failed compile; the same variable is reused for the fragment
            // compile and the link status.
            glGetShaderiv(vs, GL_COMPILE_STATUS, out rc);
            System.Console.WriteLine("status = " + rc);
            if (rc == GL_FALSE)
            {
                /* handle shader failure */
                System.Console.WriteLine("Failed to create a vertex shader.\n");
                int size;
                glGetShaderiv(vs, GL_INFO_LOG_LENGTH, out size);
                // The log is fetched into a fixed 1000-byte buffer, and size is then replaced by
                // the count of bytes GL actually wrote.
                byte[] infolog = new byte[1000];
                glGetShaderInfoLog(vs, 1000, out size, infolog);
                for (int i = 0; i < size; i++)
                {
                    char ch = System.Convert.ToChar(infolog[i]);
                    System.Console.WriteLine(ch);
                }
                System.Console.WriteLine();
                System.Console.WriteLine("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
                glDeleteShader(vs);
                throw new InvalidOperationException("Failed to create a vertex shader.");
            }
            /* Fragment shader */
            nint fs = glCreateShader(GL_FRAGMENT_SHADER);
            System.Console.WriteLine("fs =" + fs);
            glShaderSource(fs, 1, new string[]{ pss }, new int[] { pss.Length });
            glCompileShader(fs);
            glGetShaderiv(fs, GL_COMPILE_STATUS, out rc);
            if (rc == GL_FALSE)
            {
                /* handle shader failure */
                System.Console.WriteLine("Failed to create a fragment shader.\n");
                // The vertex shader compiled successfully by this point, so both shaders are
                // deleted before throwing.
                glDeleteShader(vs);
                glDeleteShader(fs);
                throw new InvalidOperationException("Failed to create a fragment shader.");
            }
            /* Create program */
            nint prog = glCreateProgram();
            System.Console.WriteLine("po =" + prog);
            if (prog == System.IntPtr.Zero)
            {
                /* handle error */
                System.Console.WriteLine("Failed to create a program.\n");
            }
            // Linking combines the attached shaders; the status check after it decides whether the
            // program can be kept.
            glAttachShader(prog, vs);
            glAttachShader(prog, fs);
            glLinkProgram(prog);
            glGetProgramiv(prog, GL_LINK_STATUS, out rc);
            if (rc == GL_FALSE)
            {
                /* handle program linking failure */
                System.Console.WriteLine("Failed to link program.\n");
                glDeleteProgram(prog);
                glDeleteShader(vs);
                glDeleteShader(fs);
                throw new InvalidOperationException("Failed to link program.");
            }
            /* Delete both shader objects as we no longer need them */
            glDeleteShader(vs);
            glDeleteShader(fs);
            programObject = prog;
            // These lookups need a linked program and must follow glLinkProgram.
            attribute_v_position = glGetAttribLocation(programObject, "v_position");
            attribute_v_normal = glGetAttribLocation(programObject, "v_normal");
            // The texture coordinate attribute is fixed at location 0 rather than queried;
            // texCoord0 is looked up separately.
            attribute_v_texcoord = 0;
            attribute_v_color = glGetAttribLocation(programObject, "v_color");
            texcoordLoc = glGetAttribLocation(programObject, "texCoord0");
            System.Console.WriteLine("attribute_v_color is " + attribute_v_color);
            System.Console.WriteLine("attribute_v_position is " + attribute_v_position);
            // All five locations go to the device, which owns the vertex attribute setup.
            gd.SetAttribValue(attribute_v_position, attribute_v_normal, attribute_v_texcoord, attribute_v_color, texcoordLoc);
        }
        /// <summary>
        /// Makes this program current and turns on depth testing with GL_LESS, so a fragment is
        /// kept only when it is nearer than the value already stored; these states stay set after
        /// the call returns.
        /// </summary>
        public void Apply()
        {
            System.Console.WriteLine("Apply");
            glUseProgram(programObject);
            /* Set the shader stage ready to draw */
            glEnable(GL_DEPTH_TEST);
            glDepthFunc(GL_LESS);
        }
        /// <summary>
        /// Looks up the named uniform on every call and uploads one 4x4 matrix. A name that GL does
        /// not find gives -1, and under GL rules an upload to -1 is silently ignored. This only
        /// reaches this program if Apply has already made it current.
        /// </summary>
        public void SetParameters(string attribName, Matrix matrix)
        {
            matrixLoc = glGetUniformLocation(programObject, attribName);
            glUniformMatrix4fv(matrixLoc, 1, GL_FALSE, ref matrix);
        }
        /// <summary>
        /// Stores the sampler uniform's location and then binds the texture through SetTexture; the
        /// order matters because SetTexture reads texUnitLoc.
        /// </summary>
        public void SetParameters(string attribName, Texture2D tex) {     //pass a texture image to opengl
            texUnitLoc = glGetUniformLocation(programObject, attribName);  
            SetTexture(tex);
        }
        /// <summary>
        /// Always uses texture unit 0: the sampler uniform is set to 0 to match GL_TEXTURE0, and
        /// the texture's GL name is bound there. If no texture SetParameters call came first,
        /// texUnitLoc still holds its default of 0.
        /// </summary>
        public void SetTexture(Texture2D texture) {
             uint texturename = texture.tex[0];

             //*** texture unit = location from shader!!!***//
            glUniform1i(texUnitLoc, 0);
            glActiveTexture(GL_TEXTURE0);
            glBindTexture(GL_TEXTURE_2D, texturename);
        }
    }
}

/*
 * Opens an X display and a plain window, then builds an EGL display, surface and OpenGL ES 2
 * context on them and makes that context current. GameWindowInitialize must run first, because
 * SwapBuffers, EndDraw and Terminate use the native handles it stores in fields. Terminate tears
 * these down in reverse order of creation.
 */
using System;
using System.Runtime.InteropServices;

namespace VELVOLIA {
	/// <summary>
	/// An X window with an OpenGL ES 2 context made current on it through EGL. The constructor
	/// opens nothing; GameWindowInitialize does.
	/// </summary>
	public class GameWindow {
		[DllImport("libX11")]
		private static extern IntPtr XOpenDisplay (IntPtr display_name);
		[DllImport("libX11")]
		private static extern IntPtr XDefaultRootWindow (IntPtr display);
		[DllImport("libX11")]
		private static extern IntPtr XCreateSimpleWindow (IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint border_width, UIntPtr border, UIntPtr background);
		[DllImport("libX11")]
		private static extern int XMapWindow (IntPtr display, IntPtr window);
		[DllImport("libX11")]
		private static extern int XDestroyWindow (IntPtr display, IntPtr window);
		[DllImport("libX11")]
		private static extern int XCloseDisplay (IntPtr display);

		[DllImport("libEGL")]
		private static extern IntPtr eglGetDisplay (IntPtr display_id);
		[DllImport("libEGL")]
		private static extern uint eglInitialize (IntPtr dpy, out int major, out int minor);
		[DllImport("libEGL")]
		private static extern uint eglChooseConfig (IntPtr dpy, int[] attrib_list, out IntPtr config, int config_size, out int num_config);
		[DllImport("libEGL")]
		private static extern IntPtr eglCreateWindowSurface (IntPtr dpy, IntPtr config, IntPtr win, int[] attrib_list);
		[DllImport("libEGL")]
		private static extern IntPtr eglCreateContext (IntPtr dpy, IntPtr config, IntPtr share_context, int[] attrib_list);
		[DllImport("libEGL")]
		private static extern uint eglMakeCurrent (IntPtr dpy, IntPtr draw, IntPtr read, IntPtr ctx);
		[DllImport("libEGL")]
		private static extern uint eglSwapBuffers (IntPtr dpy, IntPtr surface);
		[DllImport("libEGL")]
		private static extern uint eglWaitClient ();
		[DllImport("libEGL")]
		private static extern uint eglDestroyContext (IntPtr dpy, IntPtr ctx);
		[DllImport("libEGL")]
		private static extern uint eglDestroySurface (IntPtr dpy, IntPtr surface);
		[DllImport("libEGL")]
		private static extern uint eglTerminate (IntPtr dpy);

		/// <summary>
		/// Token values defined by the EGL standard; EGL_NONE ends each attribute list passed
		/// below.
		/// </summary>
		const int EGL_NONE=0x3038;
		const int EGL_RENDERABLE_TYPE=0x3040;
		const int EGL_OPENGL_ES2_BIT=0x0004;
		const int EGL_CONTEXT_CLIENT_VERSION=0x3098;

		/// <summary>
		/// Set by GameWindowInitialize and released by Terminate; the first two come from Xlib, the
		/// other three from EGL.
		/// </summary>
		IntPtr xdisplay, window, egldisplay, surface, context;

		/// <summary>
		/// The native X window; IntPtr.Zero until GameWindowInitialize has opened it.
		/// </summary>
		public IntPtr Handle { get { return window; } }

		/// <summary>
		/// Takes height before width, but passes them to XCreateSimpleWindow in width, height
		/// order.
		/// </summary>
		public void GameWindowInitialize(int height, int width)
		{
			// A null name makes Xlib use the DISPLAY environment variable, which is why the error
			// quotes it.
			xdisplay = XOpenDisplay(IntPtr.Zero);
			if(xdisplay == IntPtr.Zero) throw new Exception("Cannot open the X display \"" + Environment.GetEnvironmentVariable("DISPLAY") + "\"");
			// A child of the root window at its top-left corner, with no border and zero border
			// and background pixels.
			window = XCreateSimpleWindow(xdisplay, XDefaultRootWindow(xdisplay), 0, 0, (uint)width, (uint)height, 0, UIntPtr.Zero, UIntPtr.Zero);
			XMapWindow(xdisplay, window);

			egldisplay = eglGetDisplay(xdisplay);
			int major, minor, num_config;
			eglInitialize(egldisplay, out major, out minor);
			IntPtr config;
			// Asks for at most one configuration that can render OpenGL ES 2.
			eglChooseConfig(egldisplay, new int[] { EGL_RENDERABLE_TYPE, EGL_OPENGL_ES2_BIT, EGL_NONE }, out config, 1, out num_config);
			surface = eglCreateWindowSurface(egldisplay, config, window, null);
			// No shared context; client version 2 matches the ES2 bit requested in the
			// configuration.
			context = eglCreateContext(egldisplay, config, IntPtr.Zero, new int[] { EGL_CONTEXT_CLIENT_VERSION, 2, EGL_NONE });
			// The same surface serves for drawing and reading, so pixel reads see what was last
			// drawn to the window.
			eglMakeCurrent(egldisplay, surface, surface, context);
		}
		public void SwapBuffers()
		{
			eglSwapBuffers(egldisplay, surface);
		}
		public void EndDraw()
		{
			// Blocks until the OpenGL ES commands issued so far have finished, without presenting
			// anything.
			eglWaitClient();
		}
		public void Terminate()
		{
			// The context is released from the thread before being destroyed, and the EGL objects
			// go before the X window they were built on.
			eglMakeCurrent(egldisplay, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			eglDestroyContext(egldisplay, context);
			eglDestroySurface(egldisplay, surface);
			eglTerminate(egldisplay);
			XDestroyWindow(xdisplay, window);
			XCloseDisplay(xdisplay);
		}
	}
}

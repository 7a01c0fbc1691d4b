/*
 * Holds back-buffer preferences for one game and links games to their managers and devices through
 * a static registry. The constructor registers the game with a null device. Game.Run later finds
 * the manager with GetGameManager and calls CreateDevice, which builds the device from the stored
 * preferences and records it in the same registration.
 */
using System;
using System.Collections.Generic;

namespace VELVOLIA
{
	public class GraphicsDeviceManager {
		/// <summary>
		/// One entry per constructed manager; its device stays null until CreateDevice runs.
		/// </summary>
		private class game_registration{
			public Game game;
			public GraphicsDeviceManager device_manager;

			public GraphicsDevice device;
			public game_registration(Game g,GraphicsDeviceManager m,GraphicsDevice dev)
			{
				System.Console.WriteLine("Game Registered");
				game = g;
				device_manager = m;
				device = dev;
			}
		}


		public static readonly int DefaultBackBufferHeight = 600;
		public static readonly int DefaultBackBufferWidth = 800;
		public static readonly SurfaceFormat DefaultSurfaceFormat = SurfaceFormat.Color;
		public static readonly DepthFormat DefaultDepthStencilFormat = DepthFormat.Depth24Stencil8;
		public static readonly SurfaceFormat[] ValidAdapterFormats = new SurfaceFormat[1];
		public static readonly SurfaceFormat[] ValidBackBufferFormats = new SurfaceFormat[1];
		public static readonly DepthFormat[] ValidBackDepthBufferFormats = new DepthFormat[]{DepthFormat.Depth24Stencil8};
		/// <summary>
		/// Static and shared by every game. Entries are only added here, never removed.
		/// </summary>
		static List<game_registration> game_register = new List<game_registration>();
		private game_registration my_registration;
		private Game the_game;
		
		/// <summary>
		/// Linear search by reference; if one game built several managers, the first one registered
		/// is returned. Throws when no manager was built for the game.
		/// </summary>
		internal static GraphicsDeviceManager GetGameManager(Game g)
		{
			foreach(game_registration ga in game_register)
			{
				if(ga.game == g)
				return ga.device_manager;
			}
			throw new Exception("Game has not registered a GraphicsDeviceManager");

		}
		/// <summary>
		/// Matches the device recorded by CreateDevice. A registration whose device is still null
		/// never matches a real device.
		/// </summary>
		internal static Game GetGame(GraphicsDevice dev)
		{
			foreach(game_registration ga in game_register)
			{
				if(ga.device == dev)
				return ga.game;
			}
			throw new Exception("GraphicsDevice is not associated with a Game");

		}

		//Nonstatic
		public GraphicsDevice GraphicsDevice {get {return my_registration.device;}}
		/// <summary>
		/// Defaults are 800 wide by 600 high unless changed before Game.Run reads them, as Game1
		/// does with 800 by 800.
		/// </summary>
		private int preferredheight = DefaultBackBufferHeight;
		private int preferredwidth = DefaultBackBufferWidth;
		private bool iswindowed = true;
		private SurfaceFormat preferredbackbufferformat = DefaultSurfaceFormat;
		private DepthFormat preferreddepthstencilformat = DefaultDepthStencilFormat;

		public int PreferredBackBufferHeight {get {return preferredheight;} set {preferredheight=value;}}
		public int PreferredBackBufferWidth {get {return preferredwidth;} set {preferredwidth=value;}}
		/// <summary>
		/// Stored inverted as iswindowed, which is the value CreateDevice passes on to the device.
		/// </summary>
		public bool IsFullScreen {get {return !iswindowed;} set {iswindowed = !value;}}
		public SurfaceFormat PreferredBackBufferFormat{get {return preferredbackbufferformat;} set {preferredbackbufferformat=value;}}
		public DepthFormat PreferredDepthStencilFormat{get {return preferreddepthstencilformat;} set {preferreddepthstencilformat=value;}}


		public GraphicsDeviceManager (Game game)
		{
			the_game = game;
			my_registration = new game_registration(game,this,null);
			game_register.Add(my_registration);
		}

		/// <summary>
		/// Called by Game.Run; calling it again replaces the device stored in this manager's
		/// registration.
		/// </summary>
		internal GraphicsDevice CreateDevice()
		{
			//Create new device and then register it:
			GraphicsDevice dev = new GraphicsDevice(iswindowed,preferredwidth,preferredheight,preferredbackbufferformat,preferreddepthstencilformat,the_game.Window);
			my_registration.device = dev;
			return dev;
		}
		public void Dispose()
		{
			//Nothing for now
		}
	}
}

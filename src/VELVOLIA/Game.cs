/*
 * Runs the game loop for a subclass. Run finds the GraphicsDeviceManager registered for this game,
 * creates the one shared graphics device, initializes the native host, calls Initialize (which
 * loads content) and then calls Tick repeatedly. Each Tick advances the game clock, calls Update
 * one or more times with a fresh GameTime, and then draws and swaps the window buffers unless
 * SuppressDraw was called during that tick. Exit only sets a flag that Run checks before each
 * Tick.
 */
using System;
using System.Runtime.InteropServices;

namespace VELVOLIA {
    public class Game : IDisposable
    {
		[DllImport("libbcm_host")]
		private static extern void bcm_host_init();

		GameWindow window;
		private bool close_requested = false;

		double maxdrawdelayms; //if the draw thread is late, do extra catchup calculations if needed
		private bool isfixedtimestep;
		private TimeSpan targetelapsedtime;
		private DateTime start_time, last_time;
		private TimeSpan total_game_time; //current total time
		/// <summary>
		/// Static, so all Game instances share one device, and Run throws rather than create a
		/// second one.
		/// </summary>
		static private GraphicsDevice device = null;
		private GameTime currentgametime;
		private bool suppressdraw;
		protected internal GameWindow Window { get { return window; } }
		protected internal static GraphicsDevice GraphicsDevice { get { return device; } }

		public bool IsFixedTimeStep { get {return isfixedtimestep;} set {isfixedtimestep=value;} }
		public TimeSpan TargetElapsedTime{ get {return targetelapsedtime;} set {targetelapsedtime=value;} }

		public Game()
		{
			window=new GameWindow();
			isfixedtimestep = true;
			// TimeSpan ticks are 100 ns, so 166666 ticks is about 16.67 ms, roughly 60 updates per
			// second.
			targetelapsedtime = new TimeSpan(166666);

			maxdrawdelayms = 500f; //default drawdelay setting
		}
		/// <summary>
		/// LoadContent runs only through this base method, so an override that skips
		/// base.Initialize never loads content.
		/// </summary>
		protected virtual void Initialize(){ LoadContent();}
		protected virtual void LoadContent(){}
		protected virtual void UnloadContent(){}
		protected virtual void Update(GameTime gameTime) {}
		protected virtual bool BeginDraw(){
			return true;
		}
		protected virtual void Draw(GameTime gameTime){}
		protected virtual void EndDraw(){
			window.EndDraw();
		}
		protected virtual void BeginRun(){} //called after initialization
		protected virtual void EndRun(){} //called when game exits (not destructor!)




		public void SuppressDraw(){this.suppressdraw=true;}

		public void Tick()
		{

			// Cleared at the start of every tick, so a SuppressDraw call from Update skips only
			// this tick's draw.
			suppressdraw=false;

			DateTime current_time = DateTime.Now;
			TimeSpan t = current_time - last_time;
			if(isfixedtimestep)
			{
				double msdiff = t.TotalMilliseconds;
				double targetms = targetelapsedtime.TotalMilliseconds;
				// On time or early: sleep off the remainder, then do one normal update. With a
				// 16.67 ms target and 10 ms elapsed, the sleep is (int)(6.67+0.5) = 7 ms.
				if(msdiff<=targetms)
				{
					int sleeptimems = (int)(targetms-msdiff+.5);
					if(sleeptimems>0)
					{
						System.Threading.Thread.Sleep(sleeptimems);
						current_time=DateTime.Now;
						t=current_time-last_time; //now account for the time delay 
					}
					total_game_time +=targetelapsedtime;
					last_time=current_time;
					currentgametime = new GameTime(total_game_time,targetelapsedtime,false);
					Update(currentgametime); //update with current game time and not be in catchup mode (isrunningslow=false)
				}
				else
				{
					// Late: catch-up updates flagged as running slowly repeat until the time debt
					// reaches zero or 500 ms of update time has been spent. Each pass adds its own
					// duration minus one step to the debt: 40 ms elapsed with a 16.67 ms step
					// gives 23.33, and updates taking 1 ms bring it to 7.67 and then to -8, so two
					// updates run.
					double extratime = msdiff-targetms;
					double delaytime = 0f;

					while( extratime > 0f && delaytime<maxdrawdelayms)
					{
						total_game_time+=targetelapsedtime;
						// last_time is set before each update, so the next measurement covers only
						// that update's duration.
						last_time=current_time;
						currentgametime = new GameTime(total_game_time,targetelapsedtime,true);
						Update(currentgametime);
						current_time = DateTime.Now;
						t=current_time-last_time;
						msdiff = t.TotalMilliseconds;
						delaytime+=msdiff;
						extratime+=msdiff-targetms;
					}

				}
			}
			else
			{
				//simple implementation for now
				total_game_time += t; //just add whatever time was used this loop
				last_time = current_time;
				// ElapsedGameTime here is the measured interval since the previous tick, so it
				// varies from tick to tick.
				currentgametime = new GameTime(total_game_time,t,false);
				Update(currentgametime);

			}

			if(!suppressdraw && BeginDraw())
			{
				Draw(currentgametime);
				window.SwapBuffers();
			}

		}
		/// <summary>
		/// Restarts the clock at zero; Run calls it after Initialize, so loading time is not
		/// counted as the first tick's elapsed time.
		/// </summary>
		public void ResetElapsedTime()
		{
			start_time=DateTime.Now;
			last_time=start_time;
			total_game_time=TimeSpan.Zero;
		}
			
		public void Run()
		{
			// Throws unless a GraphicsDeviceManager was constructed for this game beforehand, as
			// Game1's constructor does.
			GraphicsDeviceManager g = GraphicsDeviceManager.GetGameManager (this);

			int gwindowheight = g.PreferredBackBufferHeight;
			System.Console.WriteLine("PreferredBackBufferHeight is "+gwindowheight);
			int gwindowwidth = g.PreferredBackBufferWidth;
			System.Console.WriteLine("PreferredBackBufferWidth is "+gwindowwidth);

			//Initialize (game will add content later);
			//Request graphics device
			if(device !=null) throw new Exception("DXna(NYI): Cannot handle multiple device managers");
			device = g.CreateDevice();

			bcm_host_init();
			Initialize();
			ResetElapsedTime();


			close_requested=false;

			window.GameWindowInitialize(gwindowheight,gwindowwidth);

			BeginRun();
			// Runs at most 1000 ticks and stops earlier once Exit sets close_requested; the flag
			// is checked before each tick.
			for(int t=0;t<1000 && !close_requested;t++)
			Tick();
			EndRun();
			Window.Terminate();


		}
		public void Exit(){close_requested=true;}
		public void Dispose(){}
		protected virtual void Dispose(bool disposing){}
	}
}

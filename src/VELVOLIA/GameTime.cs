/*
 * Timing snapshot handed to Update and Draw: the total game time, the step that produced it, and
 * whether it came from a catch-up update. Game.Tick builds a new one for every Update.
 */
using System;

namespace VELVOLIA
{
	public class GameTime {
		TimeSpan currentgametime;
		TimeSpan currentelapsedtime;
		bool  isrunningslowly;
		public GameTime(){	currentgametime=currentelapsedtime=TimeSpan.Zero; isrunningslowly = false;		}
		public GameTime(TimeSpan totalGameTime,TimeSpan elapsedGameTime)
		{
			currentgametime = totalGameTime;
			currentelapsedtime = elapsedGameTime;
			isrunningslowly = false;
		}
		
		public GameTime(TimeSpan totalGameTime,TimeSpan elapsedGameTime,bool isRunningSlowly)
		{
			currentgametime = totalGameTime;
			currentelapsedtime = elapsedGameTime;
			isrunningslowly = isRunningSlowly;
		}
		
		public TimeSpan ElapsedGameTime{get{return currentelapsedtime;}}
		public bool IsRunningSlowly{get{return isrunningslowly;}}
		public TimeSpan TotalGameTime{get{return currentgametime;}}
	}
}

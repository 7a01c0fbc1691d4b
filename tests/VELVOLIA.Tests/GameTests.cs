/*
 * Drives Game.Tick directly through a subclass that records each Update's GameTime, counts Draws
 * and can suppress drawing. With a fixed step, an early frame sleeps and then updates once, while
 * a late one catches up with updates flagged as running slowly. With a variable step, the measured
 * time is used. Also checks Run's error without a GraphicsDeviceManager and Color's packed byte
 * order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using VELVOLIA;
using Xunit;

// Game.Run can run only once in a process, and the loop's timing checks need the machine to
// themselves.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELVOLIA.Tests
{
	public class GameTests
	{
		class LoopGame : Game
		{
			public List<GameTime> updates = new List<GameTime>();
			public int draws;
			public bool suppress;
			protected override void Update(GameTime gameTime)
			{
				updates.Add(gameTime);
				// Calling SuppressDraw inside Update is what makes this Tick skip its Draw.
				if(suppress) SuppressDraw();
			}
			protected override void Draw(GameTime gameTime){ draws++; }
		}

		[Fact]
		public void EarlyFrameSleepsThenUpdatesOnceByTheTargetStep()
		{
			LoopGame game = new LoopGame();
			// Restarting the clock just before Tick makes the frame early, so Tick must wait out
			// the rest of the step.
			game.ResetElapsedTime();
			Stopwatch watch = Stopwatch.StartNew();
			game.Tick();

			Assert.True(watch.ElapsedMilliseconds >= 15, "slept " + watch.ElapsedMilliseconds + " ms");
			GameTime time = Assert.Single(game.updates);
			Assert.False(time.IsRunningSlowly);
			Assert.Equal(game.TargetElapsedTime, time.TotalGameTime);
			Assert.Equal(game.TargetElapsedTime, time.ElapsedGameTime);
			Assert.Equal(1, game.draws);
		}

		[Fact]
		public void LateFrameRunsCatchUpUpdatesFlaggedRunningSlowly()
		{
			LoopGame game = new LoopGame();
			game.ResetElapsedTime();
			Thread.Sleep(100);
			game.Tick();

			Assert.True(game.updates.Count >= 2, game.updates.Count + " updates");
			Assert.All(game.updates, time => Assert.True(time.IsRunningSlowly));
			// Each catch-up update advances the total by exactly one step, so with n updates the
			// last total is n steps.
			Assert.Equal(game.updates.Count * game.TargetElapsedTime, game.updates[game.updates.Count - 1].TotalGameTime);
		}

		[Fact]
		public void VariableStepUpdatesOnceWithTheMeasuredTime()
		{
			LoopGame game = new LoopGame();
			game.IsFixedTimeStep = false;
			game.ResetElapsedTime();
			Thread.Sleep(30);
			game.Tick();

			GameTime time = Assert.Single(game.updates);
			Assert.True(time.ElapsedGameTime >= TimeSpan.FromMilliseconds(30), time.ElapsedGameTime.ToString());
			Assert.Equal(time.ElapsedGameTime, time.TotalGameTime);
			Assert.False(time.IsRunningSlowly);
		}

		[Fact]
		public void SuppressDrawInUpdateSkipsTheDraw()
		{
			LoopGame game = new LoopGame();
			game.suppress = true;
			game.ResetElapsedTime();
			game.Tick();

			Assert.Single(game.updates);
			Assert.Equal(0, game.draws);
		}

		[Fact]
		public void RunWithoutAGraphicsDeviceManagerThrows()
		{
			Exception e = Assert.Throws<Exception>(() => new LoopGame().Run());
			Assert.Equal("Game has not registered a GraphicsDeviceManager", e.Message);
		}

		[Fact]
		public void ColorPackedValueIsAabbggrrBothWays()
		{
			// The value is packed as AABBGGRR: Red is alpha FF, blue 00, green 00 and red FF, and
			// 0x11223344 unpacks to R 44, G 33, B 22 and A 11.
			Assert.Equal(0xFF0000FFu, Color.Red.PackedValue);
			Color color = new Color();
			color.PackedValue = 0x11223344;
			Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, new byte[] { color.R, color.G, color.B, color.A });
		}
	}
}

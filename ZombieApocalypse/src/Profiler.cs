/*
 * Provides profiling hooks. Profiler, ProfileMarker, OneShotTimer and OneShotTimerMarker have
 * empty bodies, so creating, starting, stopping or disposing them has no effect. StopWatchMarker
 * starts a stopwatch when constructed and stops it in Dispose, so a using block sets the bounds of
 * the timed region.
 */
using System;

using Debug = System.Diagnostics.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace ZombieApocalypse
{
	public class Profiler
	{
		public Profiler(string name)
		{
		}

		public void Start()
		{
		}

		public void Stop()
		{
		}
	}

	struct ProfileMarker : IDisposable
	{
		public ProfileMarker(Profiler profiler)
		{
		}

		public void Dispose()
		{
		}
	}

	struct StopWatchMarker : IDisposable
	{
		string _name;
		System.Diagnostics.Stopwatch _stopwatch;

		public StopWatchMarker(string name)
		{
			_name = name;
			_stopwatch = new System.Diagnostics.Stopwatch();
			_stopwatch.Start();
		}

		public void Dispose()
		{
			_stopwatch.Stop();
		}
	}

	class OneShotTimer
	{
		public OneShotTimer(string name)
		{
		}

		public void Start()
		{
		}

		public void Stop()
		{
		}
	}

	struct OneShotTimerMarker : IDisposable
	{
		public OneShotTimerMarker(OneShotTimer timer)
		{
		}

		public void Dispose()
		{
		}
	}
}

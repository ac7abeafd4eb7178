/*
 * A fixed set of worker threads pulls tasks from a shared queue guarded by a lock on the pool. An
 * auto-reset event wakes one sleeping worker per signal, and workers re-signal while tasks or a
 * quit request remain, so wakeups chain through the set. A separate manual-reset event lets code
 * block while the pool is paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZombieApocalypse
{
	public class Processor
	{
		MyThreadPool _pool;
		Thread _thread;
		public bool Working;

		public Processor(MyThreadPool pool)
		{
			_pool = pool;
			_thread = new Thread(ThreadFunc);
			_thread.Start();
		}

		public void ThreadFunc()
		{
			try
			{
				while (true)
				{
					TaskFunc func;
					// Working is passed as an out field, so GetNextAction clears it before
					// blocking and sets it when it hands over a task.
					ThreadAction action = _pool.GetNextAction(out func, out Working);
					switch (action)
					{
						case ThreadAction.Quit:
							{
								return;
							}
						case ThreadAction.PerformTask:
							{
								func();
								break;
							}
					}
				}
			}
			catch (Exception e)
			{
				// An exception ends this worker thread, and the flag is cleared so IsBusy does not
				// keep reporting this worker as busy.
				Working = false;
				GameImpl.Instance.SetExceptionToHandle(e);
			}
		}

		public void WaitForQuit()
		{
			_thread.Join();
		}
	}

	public class MyThreadPool
	{
		Processor[] _processors;
		List<TaskFunc> _taskQueue = new List<TaskFunc>();
		AutoResetEvent _event = new AutoResetEvent(false);
		ManualResetEvent _unpaused = new ManualResetEvent(true);
		bool _wantQuit = false;

		public MyThreadPool()
		{
			// Leaves one core free: eight processors give seven workers, and a single processor
			// still gives one.
			int numProcessors = Math.Max(1, System.Environment.ProcessorCount - 1);
			_processors = new Processor[numProcessors];
			for (var i = 0; i < _processors.Length; ++i)
				_processors[i] = new Processor(this);
		}

		public void Dispose()
		{
			Resume(); // so we don't block threads when they go to check _wantQuit
			lock (this)
			{
				_wantQuit = true;
				_event.Set();
			}

			foreach (Processor processor in _processors)
				processor.WaitForQuit();
		}

		public void AddTask(TaskFunc func)
		{
			lock (this)
			{
				_taskQueue.Add(func);
				_event.Set();
			}
		}

		public void Pause()
		{
			_unpaused.Reset();
		}

		public void Resume()
		{
			_unpaused.Set();
		}

		public void BlockWhilePaused()
		{
			_unpaused.WaitOne();
		}

		public void BlockWhileBusy()
		{
			while (IsBusy())
				Thread.Sleep(1);
		}

		public bool IsBusy()
		{
			lock (this)
			{
				for (var i = 0; i < _processors.Length; ++i)
				{
					if (_processors[i].Working)
						return true;
				}
				return (_taskQueue.Count > 0);
			}
		}

		public ThreadAction GetNextAction(out TaskFunc func, out bool working)
		{
			working = false;
			_event.WaitOne();
			lock (this)
			{
				if (_taskQueue.Count > 0)
				{
					func = _taskQueue[0];
					_taskQueue.RemoveAt(0);
					working = true;

					if (_taskQueue.Count > 0)
						_event.Set(); // there may be more tasks for us to do

					return ThreadAction.PerformTask;
				}
				else if (_wantQuit)
				{
					func = null;
					_event.Set(); // let all the other sleeping threads know to quit
					return ThreadAction.Quit;
				}
			}

			func = null;
			// The thread was woken but another worker had already emptied the queue, so the caller
			// just loops and waits again.
			return ThreadAction.None;
		}
	}
}

using System;
using System.Timers;

namespace SelroLia.DOCs.Model.Plugins
{
	/// <summary>
	/// Специальный класс для асинхроного запуска сборщика мусора
	/// </summary>
	public static class GarbageCollectorRunner
	{
		/// <summary>
		/// One minute, in milliseconds.
		/// </summary>
		private const int Interval = 60 * 1000; // Intervel is 1minutes

		/// <summary>
		/// _isBusy marks a pending delayed collection; requests made meanwhile only set
		/// _needCollect, so several calls cause at most one follow-up run.
		/// </summary>
		private static bool _isBusy;
		private static bool _needCollect;
		private static Timer _timer;
		private static object _sync = new object();

		/// <summary>
		/// Запуск сборки
		/// </summary>
		public static void Collect()
		{
			lock (_sync)
			{
				if (_isBusy)
				{
					_needCollect = true;
					return;
				}

				_isBusy = true;
				Action callDelegate = CheckCollect;
				// Runs on a thread-pool thread so the caller never waits for the timer setup.
				callDelegate.BeginInvoke(callDelegate.EndInvoke, null);
			}
		}

		/// <summary>
		/// Collects at once, on the calling thread, and waits for the finalizers it leaves.
		/// </summary>
		public static void CollectSync()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		private static void CheckCollect()
		{
			if (_timer != null)
			{
				return;
			}

			_timer = new Timer(Interval);
			// One-shot timer: collection happens once, one minute after the first request.
			_timer.AutoReset = false;

			_timer.Elapsed += CheckTimer;
			_timer.Start();
		}

		private static void CheckTimer(object sender, ElapsedEventArgs e)
		{
			_timer.Elapsed -= CheckTimer;
			_timer.Stop();
			_timer.Dispose();
			_timer = null;
			// Cleared before collecting so a request arriving during collection starts a new delay
			// rather than being lost.
			_isBusy = false;

			GC.Collect();
			GC.WaitForPendingFinalizers();

			// A request that arrived during the wait triggers another delayed run.
			if (_needCollect)
			{
				_needCollect = false;
				Collect();
			}
		}
	}
}

/*
 * Pairs a key and an item with a single-shot timer that raises TimeOut once the interval given to
 * SetLifeTime has passed; calling SetLifeTime again stops and restarts the same timer.
 */
using System;
using System.Timers;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal class ItemWithLifeTime<TKey, TItem> : IDisposable
	{
		private Timer _timer;

		public event EventHandler TimeOut;

		public TKey Key { get; set; }
		public TItem Item { get; set; }

		public void SetLifeTime(int interval)
		{
			if (this._timer != null)
			{
				this._timer.Stop();
			}
			else
			{
				// With AutoReset off, each start fires Elapsed once.
				this._timer = new Timer { AutoReset = false };
				this._timer.Elapsed += this.Timer_Elapsed;
			}

			this._timer.Interval = interval;

			this._timer.Start();
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			this.TimeOut?.Invoke(this, new EventArgs());
		}

		public void Dispose()
		{
			this._timer?.Dispose();

			GC.SuppressFinalize(this);
		}
	}
}

using System;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Counts the steps of a long job up to MaxCount and reports the done share (0..1). A sub
	/// counter takes a number of this counter's steps and splits them into its own steps; disposed,
	/// it hands on what it has not counted.
	/// </summary>
	public sealed class ProgressCounter : IDisposable
	{
		private readonly ProgressCounter _parent;
		private readonly double _parentUnits;
		private readonly Action<double> _onProgress;
		private double _reportedToParent;

		public ProgressCounter(long maxCount, Action<double> onProgress = null)
			: this(null, 0, maxCount, onProgress)
		{
		}

		private ProgressCounter(ProgressCounter parent, double parentUnits, long maxCount, Action<double> onProgress)
		{
			_parent = parent;
			_parentUnits = parentUnits;
			MaxCount = maxCount;
			_onProgress = onProgress;
		}

		public long MaxCount { get; }

		public double Current { get; private set; }

		public double Progress => MaxCount <= 0 ? 1 : Math.Min(1, Current / MaxCount);

		public void Count(double steps)
		{
			Current = Math.Min(MaxCount, Current + steps);
			_onProgress?.Invoke(Progress);

			if (_parent != null)
			{
				var units = _parentUnits * Progress;
				_parent.Count(units - _reportedToParent);
				_reportedToParent = units;
			}
		}

		/// <summary> A counter of maxCount steps standing for parentUnits steps of this one. </summary>
		public ProgressCounter GetSubCounter(double parentUnits, long maxCount, Action<double> onProgress)
			=> new ProgressCounter(this, parentUnits, maxCount, onProgress);

		public void Dispose()
		{
			if (Current < MaxCount)
				Count(MaxCount - Current);
		}
	}
}

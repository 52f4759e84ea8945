/*
 * Builds a view model that feeds traced server requests into a paged, filtered list and reports
 * request throughput. The constructor creates a TraceProcessor whose ItemSaved event drives
 * ProcessorItemSaved, and starts a one-second timer that samples the processor's rate meter into
 * CurrentRequestRate. Each new rate can only raise MaxRequestRate, never lower it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using SelroLia.DOCs.ServerProfiler.Common.Services;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
	public sealed class TracingControlVM : ProfilerControlVM
	{
		public TracingControlVM(
			string name,
			System.Windows.Threading.Dispatcher dispatcher,
			ServerProfilerService profiler,
			ProfilerControlVMType vmType,
			bool isSystem = false,
			bool isTracingEnabled = false,
			bool isTracing = false)
			: base(name, dispatcher, vmType, isSystem)
		{
			// Background priority lets the rate sampling yield to UI work on the same dispatcher.
			_updateRateTimer = new DispatcherTimer(DispatcherPriority.Background, dispatcher)
			{
				Interval = TimeSpan.FromSeconds(1.0),
			};

			Processor = new TraceProcessor(profiler, isTracingEnabled, isTracing);
			Processor.ItemSaved += ProcessorItemSaved;
			_updateRateTimer.Tick += (_, _) =>
			{
				CurrentRequestRate = Processor.RateMeterService.GetCurrentRate();
			};
			_updateRateTimer.Start();
		}

		public TraceProcessor Processor { get; set; }

		public ServerRequestsInfo DataRequest => Processor.DataRequest;
		public CollectionViewSource CollectionViewSource { get; set; }

		private readonly System.Windows.Threading.DispatcherTimer _updateRateTimer;

		private double _currentRequestRate;
		public double CurrentRequestRate
		{
			get => _currentRequestRate;
			set
			{
				// MaxRequestRate is compared only when SetPropertyValue reports a change, so it
				// tracks the highest rate sampled so far.
				if (SetPropertyValue(ref _currentRequestRate, value))
				{
					if (MaxRequestRate < value)
					{
						MaxRequestRate = value;
					}
				}
			}
		}

		private double _maxRequestRate;
		public double MaxRequestRate
		{
			get => _maxRequestRate;
			set => SetPropertyValue(ref _maxRequestRate, value);
		}

		public List<QueryExtraDescription> QueryDescriptions => SqlParser.GetQueryDescriptions();

		/// <summary>
		/// Invoke runs the handler synchronously on the dispatcher thread, so DataRequest is only
		/// touched there and the caller waits until it finishes.
		/// </summary>
		public void ProcessorItemSaved(ServerRequestInfo item) =>
			Dispatcher.Invoke(() =>
			{
				if (!Processor.IsTracing)
				{
					return;
				}

				bool isItemValid = DataRequest.Predicates.Count == 0;
				if (!isItemValid)
				{
					// Each predicate overwrites the flag and the loop stops at the first failure,
					// so all predicates must pass.
					foreach (var predicate in DataRequest.Predicates)
					{
						switch (predicate.PredicateType)
						{
							case PredicateType.RequestName:
								isItemValid = item.RequestName.StartsWith(predicate.Value, StringComparison.OrdinalIgnoreCase);
								break;
							case PredicateType.ClientViewName:
								isItemValid = item.ClientViewName.Contains(predicate.Value);
								break;
							case PredicateType.Queries:
								isItemValid = item.Queries.Any(x => x.Text.Contains(predicate.Value));
								break;
							case PredicateType.Duration:
								if (long.TryParse(predicate.Value, out long minDuration))
								{
									isItemValid = item.Duration.Ticks >= minDuration;
								}

								break;
							case PredicateType.Time:
								if (long.TryParse(predicate.Value, out long fromDateTicks))
								{
									isItemValid = item.StartTime.Ticks >= fromDateTicks;
									// Value2 is an optional upper bound; without it only the start
									// time is checked.
									if (long.TryParse(predicate.Value2, out long toDateTicks))
									{
										isItemValid = isItemValid && item.EndTime.Ticks <= toDateTicks;
									}
								}

								break;
						}

						if (!isItemValid)
						{
							break;
						}
					}
				}

				int index = DataRequest.CountByFilter;
				if (isItemValid)
				{
					// With PageSize 50 and CountByFilter 50, the item is not stored; the counter
					// rises to 51 and index stays 50.
					if (index < DataRequest.Options.PageSize)
					{
						index = DataRequest.Add(item);
						DataRequest.InvokeCollectionAdd(item, index);
					}
					else
					{
						++DataRequest.CountByFilter;
					}
				}

				// Raised for every item that passes the tracing check, even rejected ones, with
				// the stored index or the current filtered count.
				DataRequest.InvokeItemAdded(item, index);
			});

		public override void Dispose()
		{
			// The timer is stopped first so a late tick cannot read the rate meter of a disposed
			// processor.
			_updateRateTimer.Stop();
			Processor.Dispose();
			base.Dispose();
		}
	}
}

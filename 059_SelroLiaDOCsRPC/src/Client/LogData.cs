/*
 * Records one logged call, timed from construction. Finish stops the clock, stores the duration
 * and hands the record to the logger's OnComplete.
 */
using System;
using System.Diagnostics;

using JetBrains.Annotations;

namespace SelroLia.DOCs.RPC.Client
{
	[PublicAPI]
	public sealed class LogData
	{
		private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
		private readonly CallHandlerLogger _logger;

		public string MethodName { get; }
		public string[] Parameters { get; }
		public DateTime StartTime { get; }
		public TimeSpan Duration { get; internal set; }
		public ClientCallContext Context { get; }
		public Exception Exception { get; internal set; }
		public StackTrace StackTrace { get; set; }

		public override string ToString()
		{
			return MethodName;
		}

		internal LogData(CallHandlerLogger logger, ClientCallContext context, params string[] parameters)
		{
			Context = context ?? throw new ArgumentNullException(nameof(context));
			StartTime = DateTime.Now;
			MethodName = context.MethodName;
			Parameters = parameters ?? Array.Empty<string>();
			_logger = logger;

			if (_logger.RecordStackTrace)
			{
				// Skipping one frame keeps the LogData constructor itself out of the captured
				// trace.
				StackTrace = new StackTrace(1);
			}
		}

		internal void Finish()
		{
			// Only the first Finish reports; later calls return early because the stopwatch has
			// already stopped.
			if (!_stopwatch.IsRunning)
			{
				return;
			}

			_stopwatch.Stop();
			Duration = _stopwatch.Elapsed;
			_logger?.OnComplete(this);
		}
	}
}

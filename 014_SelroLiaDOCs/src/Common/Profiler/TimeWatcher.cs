/*
 * Profiling types for disposable scopes. TimeWatcher keeps a caption, which defaults to
 * "TimeWatcher", together with optional sent and received byte counts. TimeWatcherContext carries
 * a creation date, an elapsed time and the byte counts, and ConsoleTimeWatcher overrides Write to
 * print each message on its own console line. Dispose(bool) and Write are virtual hooks with empty
 * bodies in the base class.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Common.Resources;

using WatcherTuple = System.ValueTuple<string, long, long>;

namespace SelroLia.DOCs.Common.Profiler
{
	public class TimeWatcher : IDisposable
	{
		private readonly string _caption;
		private readonly long _bytesSent;
		private readonly long _bytesReceived;
		public TimeWatcher(string caption = null, Action<TimeWatcherContext> onFinished = null)
		{
			_caption = caption ?? "TimeWatcher";
		}

		/// <summary>
		/// Caption, bytes sent and bytes received come from tuple items one to three, and a null
		/// caption still falls back to the default.
		/// </summary>
		public TimeWatcher(WatcherTuple context, Action<TimeWatcherContext> onFinished = null)
		{
			_caption = context.Item1 ?? "TimeWatcher";
			_bytesSent = context.Item2;
			_bytesReceived = context.Item3;
		}


		public static void AppendCommonLogger(ICommonLogger appendedCoommonLogger)
		{
			
		}

		public void Dispose()
		{
			// Derived classes put cleanup in Dispose(bool), and SuppressFinalize then skips
			// finalization for this object.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		protected virtual void Write(string message)
		{
		}

		#region Редко используемые типы

		/// <summary>
		/// Pairs a caption with a measured time, so ToString for "Load" and 1.5 seconds gives
		/// "Load: 00:00:01.5000000".
		/// </summary>
		internal struct TimeWatcherLogEntry
		{
			public TimeWatcherLogEntry(string caption, TimeSpan time)
			{
				Caption = caption;
				Time = time;
			}

			public string Caption { get; }
			public TimeSpan Time { get; }

			public override string ToString()
			{
				return $"{Caption}: {Time}";
			}
		}

		#endregion
	}

	public struct TimeWatcherContext
	{
		/// <summary>
		/// Because this constructor is internal, only code in this assembly can build a context
		/// with filled-in values.
		/// </summary>
		internal TimeWatcherContext(DateTime creationDate, TimeSpan elapsed, long bytesSent, long bytesReceived)
		{
			CreationDate = creationDate;
			Elapsed = elapsed;
			BytesSent = bytesSent;
			BytesReceived = bytesReceived;
		}

		public DateTime CreationDate { get; }

		public TimeSpan Elapsed { get; }

		public long BytesSent { get; }

		public long BytesReceived { get; }
	}

	public class ConsoleTimeWatcher : TimeWatcher
	{
		/// <summary>
		/// Only the caption is passed on, so a null caption becomes the base default.
		/// </summary>
		public ConsoleTimeWatcher(string caption = null)
			: base(caption)
		{
		}

		protected override void Write(string message)
		{
			Console.WriteLine(message);
		}
	}
}

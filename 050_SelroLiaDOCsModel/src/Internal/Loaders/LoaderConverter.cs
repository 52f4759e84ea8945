/*
 * Turns a sequence of server response parts into one accumulated list of results. `Read` or
 * `ReadAsync` pulls parts from a `ResponseReader` until it runs out or cancellation is seen. Each
 * part passes through the subclass's `Convert` and is stored as its own list. The stored parts can
 * afterwards be taken back as one merged list through `GetObjects`, or enumerated lazily as a flat
 * sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	/// <summary>
	/// Non-generic base so callers can drive reading without knowing the result type.
	/// </summary>
	internal abstract class LoaderConverter<TSource> : IDisposable
	{
		/// <summary>
		/// Returns the number of response parts consumed.
		/// </summary>
		public abstract int Read(ResponseReader<TSource> reader);
		public abstract ValueTask<int> ReadAsync(ResponseReader<TSource> reader);
		public virtual void Dispose() { }
	}

	/// <summary>
	/// Holds one converted list per response part, in the order the parts were added.
	/// </summary>
	internal abstract class LoaderConverter<TSource, TResult> : LoaderConverter<TSource>, IEnumerable<TResult> where TResult : class
	{
		public LoaderConverter(CancellationToken token)
		{
			Token = token;
		}

		public CancellationToken Token { get; }

		/// <summary>
		/// Maps one response part to its results; an exception thrown here costs only that part.
		/// </summary>
		protected abstract List<TResult> Convert(TSource part);

		#region GetObjectsAndEnumerators

		/// <summary>
		/// Работает только при разборе объектов последовательно, а не параллельно<br/>
		/// </summary>
		public List<TResult> GetObjects()
		{
			// With a single part the stored list itself is returned rather than a copy.
			if (_objects.Count == 1)
				return _objects[0];

			// Capacity is the total of the non-null parts, e.g. parts of 3, null and 2 items give
			// 5.
			var objects = new List<TResult>(_objects.Sum(list => list?.Count ?? 0));

			for (var i = 0; i < _objects.Count; i++)
			{
				var part = _objects[i];

				if (part is not null)
					objects.AddRange(part);
			}

			return objects;
		}

		#endregion

		#region Module Methods

		/// <summary>
		/// The count includes parts whose conversion failed, since `ReadPart` still records them.
		/// </summary>
		public sealed override int Read(ResponseReader<TSource> reader)
		{
			if (reader is null) return 0;

			var partIndex = 0;

			while (reader.MoveNext())
			{
				// Checked only after `MoveNext` has advanced, so a cancelled read leaves that part
				// unconverted and returns the count of parts handled before it.
				if (Token.IsCancellationRequested)
					return partIndex;

				ReadPart(reader);

				partIndex++;
			}

			return partIndex;
		}

		public sealed override async ValueTask<int> ReadAsync(ResponseReader<TSource> reader)
		{
			if (reader is null) return 0;

			var partIndex = 0;

			while (await reader.MoveNextAsync().ConfigureAwait(false))
			{
				if (Token.IsCancellationRequested)
					return partIndex;

				await ReadPartAsync(reader).ConfigureAwait(false);

				partIndex++;
			}

			return partIndex;
		}

		public List<TResult> ReadPart(ResponseReader<TSource> reader)
		{
			List<TResult> objects;

			// A failed conversion is recorded as an empty list, so part positions stay aligned
			// with the reader.
			try
			{
				objects = Convert(reader.Current);
			}
			catch
			{
				objects = new List<TResult>();
			}

			// The lock lets several parts be added concurrently; the order of `_objects` is then
			// the order of completion.
			lock (_syncRoot)
			{
				_objects.Add(objects);
			}

			return objects;
		}

		public async ValueTask<List<TResult>> ReadPartAsync(ResponseReader<TSource> reader)
		{
			List<TResult> objects;

			try
			{
				objects = await ConvertAsync(reader.Current).ConfigureAwait(false);
			}
			catch
			{
				objects = new List<TResult>();
			}

			lock (_syncRoot)
			{
				_objects.Add(objects);
			}

			return objects;
		}

		#endregion

		#region Virtual Methods

		/// <summary>
		/// By default this runs the synchronous `Convert` and wraps the result.
		/// </summary>
		protected virtual ValueTask<List<TResult>> ConvertAsync(TSource part)
		{
			return new ValueTask<List<TResult>>(Convert(part));
		}

		#endregion

		/// <summary>
		/// One entry per converted part; entries may be null only if `Convert` returns null.
		/// </summary>
		private readonly List<List<TResult>> _objects = new();
		private readonly object _syncRoot = new();

		#region IEnumerable<TResult> Members

		/// <summary>
		/// Lazy and unlocked: it reads `_objects` as it stands while being enumerated.
		/// </summary>
		public IEnumerator<TResult> GetEnumerator() => _objects.Where(list => list is not null).SelectMany(list => list).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion
	}
}

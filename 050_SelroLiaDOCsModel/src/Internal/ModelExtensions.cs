using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Small helpers the model's own code uses: awaits that do not return to the captured
	/// context, a wait handle set after it may have been disposed, a value set up in place, and
	/// tuple-style reading of dictionary entries.
	/// </summary>
	internal static class ModelExtensions
	{
		public static ConfiguredTaskAwaitable DontCapture(this Task task) => task.ConfigureAwait(false);

		public static ConfiguredTaskAwaitable<T> DontCapture<T>(this Task<T> task) => task.ConfigureAwait(false);

		public static ConfiguredValueTaskAwaitable DontCapture(this ValueTask task) => task.ConfigureAwait(false);

		public static ConfiguredValueTaskAwaitable<T> DontCapture<T>(this ValueTask<T> task) => task.ConfigureAwait(false);

		/// <summary>
		/// Sets the event; an event already disposed is left alone.
		/// </summary>
		public static void SafeSet(this EventWaitHandle waitHandle)
		{
			try
			{
				waitHandle.Set();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// The value itself; a null value throws ArgumentNullException.
		/// </summary>
		public static T CheckNull<T>(this T value) where T : class
		{
			return value ?? throw new ArgumentNullException(nameof(value));
		}

		/// <summary>
		/// Runs the action on the value and returns the value.
		/// </summary>
		public static T Apply<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}

		/// <summary>
		/// Awaits the action on the value and returns the value.
		/// </summary>
		public static async ValueTask<T> ApplyAsync<T>(this T value, Func<T, Task> action)
		{
			await action(value).ConfigureAwait(false);
			return value;
		}

		/// <summary>
		/// The items the asynchronous predicate accepts, tested one after another in the sequence's order.
		/// </summary>
		public static async IAsyncEnumerable<T> WhereAsync<T>(this IEnumerable<T> source, Func<T, CancellationToken, ValueTask<Boolean>> predicate,
			[EnumeratorCancellation] CancellationToken token = default)
		{
			foreach (T item in source)
			{
				token.ThrowIfCancellationRequested();
				if (await predicate(item, token).ConfigureAwait(false))
					yield return item;
			}
		}

		/// <summary>
		/// Whether the two values differ by no more than floating-point rounding (relative to the
		/// larger of them, and absolutely near zero).
		/// </summary>
		public static bool IsApproximatelyEqualTo(this double value, double other)
		{
			const double tolerance = 1e-9;

			return Math.Abs(value - other) <= tolerance * Math.Max(1.0, Math.Max(Math.Abs(value), Math.Abs(other)));
		}

		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
		{
			key = pair.Key;
			value = pair.Value;
		}
	}
}

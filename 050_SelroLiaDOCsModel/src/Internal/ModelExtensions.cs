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

		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
		{
			key = pair.Key;
			value = pair.Value;
		}
	}
}

/*
 * Maps keys to values without keeping the keys alive. Each key is wrapped in a WeakKey that holds
 * a weak reference and the key's identity hash, taken while the key is still alive.
 * WeakKeyComparer matches two wrappers only when both point to the same living object. Dead
 * entries are swept by RemoveDead before Add, the indexer setter and Count, and enumeration yields
 * only pairs whose key is still alive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Common.WeakEvents
{
	/// <summary>
	/// A dictionary whose keys are held weakly and compared by reference: an entry goes away once
	/// its key has been collected, so the dictionary does not keep its keys alive.
	/// </summary>
	public class WeakKeyDictionary<TKey, TValue> : IDictionary<TKey, TValue> where TKey : class
	{
		/// <summary>
		/// The comparer is what makes a fresh WeakKey built for a lookup find the stored one.
		/// </summary>
		private readonly Dictionary<WeakKey, TValue> _items = new Dictionary<WeakKey, TValue>(new WeakKeyComparer());

		/// <summary>
		/// Looks up and adds in two separate steps, so the factory runs only when the key is
		/// missing.
		/// </summary>
		public TValue GetOrAdd(TKey key, Func<TKey, TValue> factory)
		{
			if (TryGetValue(key, out var value))
				return value;

			value = factory(key);
			Add(key, value);
			return value;
		}

		public TValue this[TKey key]
		{
			get
			{
				if (TryGetValue(key, out var value))
					return value;

				throw new KeyNotFoundException();
			}
			set
			{
				// Sweeping before the store keeps dead entries from piling up in a dictionary that
				// is only ever assigned to.
				RemoveDead();
				_items[new WeakKey(key)] = value;
			}
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return _items.TryGetValue(new WeakKey(key), out value);
		}

		public bool ContainsKey(TKey key) => TryGetValue(key, out _);

		public void Add(TKey key, TValue value)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			RemoveDead();
			_items.Add(new WeakKey(key), value);
		}

		public bool Remove(TKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return _items.Remove(new WeakKey(key));
		}

		public ICollection<TKey> Keys => Alive().Select(x => x.Key).ToList();

		public ICollection<TValue> Values => Alive().Select(x => x.Value).ToList();

		public int Count
		{
			get
			{
				RemoveDead();
				return _items.Count;
			}
		}

		public bool IsReadOnly => false;

		/// <summary>
		/// Clear empties the dictionary, dead entries included.
		/// </summary>
		public void Clear() => _items.Clear();

		public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

		public bool Contains(KeyValuePair<TKey, TValue> item) =>
			TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);

		public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => Alive().ToList().CopyTo(array, arrayIndex);

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => Alive().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private IEnumerable<KeyValuePair<TKey, TValue>> Alive()
		{
			// Enumerates over a copy, so the dictionary can change while callers iterate.
			foreach (var item in _items.ToList())
			{
				// An entry whose key was collected is skipped here, even though it stays stored
				// until the next sweep.
				if (item.Key.Reference.Target is TKey key)
					yield return new KeyValuePair<TKey, TValue>(key, item.Value);
			}
		}

		private void RemoveDead()
		{
			// The keys come straight from the dictionary, so Remove finds them through the
			// comparer's ReferenceEquals case even though their targets are gone.
			foreach (var key in _items.Keys.Where(x => !x.Reference.IsAlive).ToList())
				_items.Remove(key);
		}

		private sealed class WeakKey
		{
			public readonly WeakReference Reference;
			public readonly int HashCode;

			public WeakKey(object key)
			{
				Reference = new WeakReference(key);
				// The hash is taken at construction, while the key is alive. It stays usable after
				// collection, and as an identity hash it ignores any overridden GetHashCode.
				HashCode = RuntimeHelpers.GetHashCode(key);
			}
		}

		private sealed class WeakKeyComparer : IEqualityComparer<WeakKey>
		{
			public bool Equals(WeakKey x, WeakKey y)
			{
				if (ReferenceEquals(x, y))
					return true;

				// A collected target never equals anything, so a dead entry cannot be found
				// through a new lookup key.
				var target = x.Reference.Target;
				return target != null && ReferenceEquals(target, y.Reference.Target);
			}

			public int GetHashCode(WeakKey obj) => obj.HashCode;
		}
	}
}

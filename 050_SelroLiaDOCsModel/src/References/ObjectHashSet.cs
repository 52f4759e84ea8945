/*
 * Stores keys derived from objects rather than the objects themselves. Add, Contains and Remove
 * pass their argument through the key selector, while Remove by VersionKey uses the id selector
 * instead. Both selectors must therefore produce equal keys for the same object, or removal by key
 * will miss it. A new set can copy another set's keys, which GetItems exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References
{
	internal class ObjectHashSet<TKey, TObject> : IObjectHashSet<TObject>, IObjectHashSet
	{
		private readonly HashSet<TKey> _hashSet;

		private readonly Func<TObject, TKey> _keySelector;

		private readonly Func<VersionKey, TKey> _idSelector;

		public ObjectHashSet(Func<TObject, TKey> keySelector, Func<VersionKey, TKey> idSelector, IObjectHashSet other)
		{
			// Copying reads the other set through GetItems<TKey>, so its stored keys must be
			// castable to TKey.
			_hashSet = other == null ? new HashSet<TKey>() : new HashSet<TKey>(other.GetItems<TKey>());

			_keySelector = keySelector;
			_idSelector = idSelector;
		}

		#region Реализация IObjectHashSet<TObject>

		public int Count => _hashSet.Count;

		public bool Add(TObject @object) => _hashSet.Add(_keySelector(@object));

		public bool Contains(TObject @object) => _hashSet.Contains(_keySelector(@object));

		public bool Remove(TObject @object) => _hashSet.Remove(_keySelector(@object));

		public bool Remove(VersionKey key) => _hashSet.Remove(_idSelector(key));

		/// <summary>
		/// Cast is lazy, so a mismatched TResult fails only while the result is enumerated.
		/// </summary>
		public IEnumerable<TResult> GetItems<TResult>() => _hashSet.Cast<TResult>();

		#endregion
	}
}

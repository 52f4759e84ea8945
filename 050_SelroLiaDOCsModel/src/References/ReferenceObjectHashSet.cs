/*
 * Set of reference objects keyed by a caller-supplied selector, so adding, checking and removing
 * all compare the selected keys rather than the objects themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.References
{
	internal class ReferenceObjectHashSet<T> : IReferenceObjectHashSet
	{
		private readonly HashSet<T> _hashSet;
		private readonly Func<ReferenceObject, T> _keySelector;

		public ReferenceObjectHashSet(Func<ReferenceObject, T> keySelector, IReferenceObjectHashSet other)
		{
			if (other == null)
			{
				_hashSet = new HashSet<T>();
			}
			else
			{
				// Copies the other set's keys and casts them to T, so other must hold keys of the
				// same type.
				_hashSet = new HashSet<T>(other.GetItems<T>());
			}

			_keySelector = keySelector;
		}

		public int Count
		{
			get { return _hashSet.Count; }
		}

		public bool Add(ReferenceObject referenceObject)
		{
			T key = _keySelector(referenceObject);
			// Returns false when an object with the same key is already present, even if it is a
			// different object.
			return _hashSet.Add(key);
		}

		public bool Contains(ReferenceObject referenceObject)
		{
			T key = _keySelector(referenceObject);
			return _hashSet.Contains(key);
		}

		public bool Remove(ReferenceObject referenceObject)
		{
			T key = _keySelector(referenceObject);
			return _hashSet.Remove(key);
		}

		public IEnumerable<TResult> GetItems<TResult>()
		{
			return _hashSet.Cast<TResult>();
		}
	}
}

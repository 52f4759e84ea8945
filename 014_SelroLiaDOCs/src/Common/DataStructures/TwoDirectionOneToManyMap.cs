using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.DataStructures
{
	/// <summary>
	/// Links each "one" item with its "many" items and each "many" item back with its "one".
	/// The many items of a one come either with it or from the selector given to the constructor.
	/// A one added again gets the new items added to those it has.
	/// </summary>
	public class TwoDirectionOneToManyMap<TOne, TMany>
	{
		private readonly Func<TOne, IEnumerable<TMany>> _getMany;
		private readonly Dictionary<TOne, List<TMany>> _oneToMany = new Dictionary<TOne, List<TMany>>();
		private readonly Dictionary<TMany, TOne> _manyToOne = new Dictionary<TMany, TOne>();

		public TwoDirectionOneToManyMap(Func<TOne, IEnumerable<TMany>> getMany)
		{
			_getMany = getMany ?? throw new ArgumentNullException(nameof(getMany));
		}

		public TwoDirectionOneToManyMap(IEnumerable<KeyValuePair<TOne, IEnumerable<TMany>>> items)
		{
			foreach (var item in items)
				Add(item.Key, item.Value);
		}

		/// <summary>
		/// Adds the one with the many items its selector gives.
		/// </summary>
		public void Add(TOne one)
		{
			if (_getMany == null)
				throw new InvalidOperationException("The map has no selector of many items.");

			Add(one, _getMany(one));
		}

		public void Add(TOne one, IEnumerable<TMany> many)
		{
			if (!_oneToMany.TryGetValue(one, out var list))
				_oneToMany.Add(one, list = new List<TMany>());

			if (many == null)
				return;

			foreach (var item in many)
			{
				list.Add(item);
				_manyToOne[item] = one;
			}
		}

		public void Clear()
		{
			_oneToMany.Clear();
			_manyToOne.Clear();
		}
	}
}

using System.Collections.Generic;

namespace SelroLia.DOCs.Common.DataStructures
{
	/// <summary>
	/// Links each first item with one second item and that second item back with it.
	/// </summary>
	public class TwoDirectionOneToOneMap<TFirst, TSecond>
	{
		private readonly Dictionary<TFirst, TSecond> _firstToSecond = new Dictionary<TFirst, TSecond>();
		private readonly Dictionary<TSecond, TFirst> _secondToFirst = new Dictionary<TSecond, TFirst>();

		/// <summary>
		/// Adds the pair unless either item is linked already.
		/// </summary>
		public bool TryAdd(TFirst first, TSecond second)
		{
			if (_firstToSecond.ContainsKey(first) || _secondToFirst.ContainsKey(second))
				return false;

			_firstToSecond.Add(first, second);
			_secondToFirst.Add(second, first);
			return true;
		}

		/// <summary>
		/// Gives the first item linked with the second.
		/// </summary>
		public bool TryGetValue(TSecond second, out TFirst first)
		{
			return _secondToFirst.TryGetValue(second, out first);
		}

		/// <summary>
		/// Removes the first item with the second it is linked with.
		/// </summary>
		public bool Remove(TFirst first)
		{
			if (!_firstToSecond.TryGetValue(first, out TSecond second))
				return false;

			_firstToSecond.Remove(first);
			_secondToFirst.Remove(second);
			return true;
		}
	}
}

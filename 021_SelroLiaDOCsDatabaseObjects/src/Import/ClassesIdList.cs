/*
 * Holds a sorted copy of a set of class ids and compares by content, so equal sets give equal
 * lists and equal hashes.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal class ClassesIdList : List<int>
	{
		private readonly int _hashCode;

		public ClassesIdList(HashSet<int> source)
			: base(source.OrderBy(id => id))
		{
			_hashCode = 0;
			foreach (var id in this) {
				// XOR of all ids, e.g. {1, 2, 4} hashes to 7.
				_hashCode ^= id;
			}
		}

		public override int GetHashCode()
		{
			return _hashCode;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			var list = ((ClassesIdList)obj);
			if (list.Count != Count)
				return false;
			return this.SequenceEqual(list);
		}
	}
}

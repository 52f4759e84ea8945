using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Structure
{
	/// <summary>
	/// The parameter groups of a type that has no base type: only the group the type belongs to.
	/// </summary>
	internal sealed class GroupCollection<T> : IEnumerable<T> where T : ParameterGroup
	{
		private readonly T _group;

		public GroupCollection(T group)
		{
			_group = group;
		}

		public IEnumerator<T> GetEnumerator()
		{
			if (_group != null)
				yield return _group;
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The values of a path that leads to several objects or values.
	/// </summary>
	public abstract class ObjectValueCollection : ObjectValue, IEnumerable<ObjectValue>
	{
		/// <summary>
		/// The values, in the order the path gave them.
		/// </summary>
		public abstract IReadOnlyList<ObjectValue> Values { get; }

		public int Count => Values.Count;

		public override bool IsCollection => true;

		public IEnumerator<ObjectValue> GetEnumerator() => Values.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The values of a path that leads to several objects or values (a list of linked objects, of
	/// child objects, of signatures...).
	/// </summary>
	public class ListObjectValueCollection : ObjectValueCollection
	{
		private readonly List<ObjectValue> _values;

		public ListObjectValueCollection(IEnumerable<ObjectValue> values)
		{
			_values = values?.Where(v => v != null).ToList() ?? new List<ObjectValue>();
		}

		/// <summary>
		/// The values, in the order the path gave them.
		/// </summary>
		public override IReadOnlyList<ObjectValue> Values => _values;

		public override bool IsObject => _values.Count > 0 && _values.All(v => v.IsObject);

		/// <summary>
		/// The values themselves.
		/// </summary>
		protected override object GetValue() => _values.Select(v => v.Value).ToList();

		public override string ToString() => string.Join("; ", _values.Select(v => v.ToString()));
	}
}

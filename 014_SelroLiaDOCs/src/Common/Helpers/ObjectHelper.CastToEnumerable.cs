using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers
{
	public static partial class ObjectHelper
	{
		/// <summary>
		/// The items of a sequence as objects; a value that is not a sequence gives a sequence of
		/// itself alone, null an empty sequence.
		/// </summary>
		public static IEnumerable<object> CastToEnumerable(object value)
		{
			if (value == null)
				return Enumerable.Empty<object>();

			if (value is IEnumerable enumerable)
				return enumerable.Cast<object>();

			return new[] { value };
		}
	}
}

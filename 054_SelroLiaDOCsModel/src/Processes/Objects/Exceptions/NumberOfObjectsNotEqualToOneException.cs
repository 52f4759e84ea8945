using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Представляет исключение, возникающее, когда количество объектов в бизнес-процессе не равно единице
	/// </summary>
	[Serializable]
	public class NumberOfObjectsNotEqualToOneException : Exception
	{
		public NumberOfObjectsNotEqualToOneException() { }

		/// <summary>
		/// Lists each object in single quotes, comma-separated; for two objects A and B the list
		/// reads 'A', 'B'. objects must not be null.
		/// </summary>
		public NumberOfObjectsNotEqualToOneException(int count, IEnumerable<object> objects) : base(string.Format(Texts.NumberOfObjectsInBusinessProcessIsNotEqualToOneMessage, count, string.Join(", ", objects.Select(obj => string.Format("'{0}'", obj))))) { }
	}
}

using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Objects (references, classes) that a localization of the product leaves out: they are neither
	/// shown nor reported. The product's localization excludes no objects, so the list is empty.
	/// </summary>
	public static class LocalizationExceptionsHelper
	{
		private static readonly HashSet<Guid> _excludedGuids = new HashSet<Guid>();

		/// <summary>
		/// True when the object with this Guid belongs to the current localization (is not excluded).
		/// </summary>
		public static bool IsValidGuid(Guid guid)
		{
			return !_excludedGuids.Contains(guid);
		}
	}
}

using System;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Provides methods for working with <see cref="CheckColumnExistsAttribute"/>.
	/// </summary>
	public static class CheckColumnExistsAttributeHelper
	{
		/// <summary>
		/// Returns <c>true</c> if the object has a need to check the columns.
		/// </summary>
		/// <param name="val">Object to check.</param>
		public static bool NeedsToCheckFieldExists(object val)
		{
			// Null never needs a column check, unlike the support helpers which default to true.
			if (val == null)
				return false;

			if (!(val is Enum))
			{
				return ((CheckColumnExistsAttribute[])val.GetType().GetCustomAttributes(typeof(CheckColumnExistsAttribute), false)).Length > 0;
			}

			// For enums the attribute is read from the field named by the value.
			return ((CheckColumnExistsAttribute[])val.GetType().GetField(val.ToString()).
				GetCustomAttributes(typeof(CheckColumnExistsAttribute), false)).Length > 0;
		}
	}
}

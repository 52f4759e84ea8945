using System;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// The type's name as it is written into stored XML and read back with Type.GetType (the
		/// full name and the assembly's simple name); null for no type.
		/// </summary>
		public static string GetTypeName(this Type type)
		{
			return type?.GetCompressedTypeName();
		}
	}
}

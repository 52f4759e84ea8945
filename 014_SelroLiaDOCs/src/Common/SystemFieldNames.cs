using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;


namespace SelroLia.DOCs.Common
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public static class SystemFieldNames
	{
		private static readonly string[] _names = Enum.GetValues(typeof(SystemFields)).Cast<SystemFields>().Distinct().Select(field => field.ToString()).ToArray();

		public static int Count
		{
			get { return _names.Length; }
		}

		public static string GetName(SystemFields field)
		{
			// Indexing by numeric value assumes SystemFields runs 0, 1, 2… without gaps (a second
			// spelling of a member has one name here, the one ToString gives). Other values throw
			// IndexOutOfRangeException.
			return _names[(int)field];
		}
	}
}

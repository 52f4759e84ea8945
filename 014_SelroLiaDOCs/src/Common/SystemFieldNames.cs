using System;
using System.Diagnostics.CodeAnalysis;


namespace SelroLia.DOCs.Common
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public static class SystemFieldNames
	{
		private static readonly string[] _names = Enum.GetNames(typeof(SystemFields));

		public static int Count
		{
			get { return _names.Length; }
		}

		public static string GetName(SystemFields field)
		{
			// Indexing by numeric value assumes SystemFields runs 0, 1, 2… without gaps. Other
			// values throw IndexOutOfRangeException.
			return _names[(int)field];
		}
	}
}

/*
 * Classifies data sources by file extension, ignoring case, and supplies the matching function
 * that turns stored table names back into plain names.
 */
using System;
using System.Linq;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SyncData.Model
{
	internal static class DatabaseAdapterHelper
	{
		private static readonly String[] _excelFileExtensions = { "xls", "xlsx" };
		private static readonly String[] _textFileExtensions = { "csv", "txt" };

		public static Boolean IsDbfDatabase (DatabaseInfo schema)
		{ 
			return IsDbfDatabase(schema.FileExtension);
		}

		public static Boolean IsDbfDatabase (String extension)
		{
			return "dbf".Equals(extension, StringComparison.OrdinalIgnoreCase);
		}

		public static Boolean IsExcelDatabase (DatabaseInfo schema)
		{
			return IsExcelDatabase(schema.FileExtension);
		}

		public static Boolean IsExcelDatabase (String extension)
		{
			return _excelFileExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
		}

		public static Boolean IsTextDatabase (DatabaseAdapter database)
		{
			return IsTextDatabase(database.DatabaseParameters.FileExtension);
		}

		public static Boolean IsTextDatabase (DatabaseInfo schema)
		{
			return IsTextDatabase(schema.FileExtension);
		}

		public static Boolean IsTextDatabase (String extension)
		{
			// A null extension matches neither entry and returns false.
			return _textFileExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Excel is checked before text, and any other source keeps names unchanged.
		/// </summary>
		public static Func<String, String> GetNameFunc (DatabaseInfo schema)
		{
			if (IsExcelDatabase(schema))
			{
				return TrimExcelName;
			}
			if (IsTextDatabase(schema))
			{
				return TrimCsvName;
			}
			return (n) => n;
		}

		/// <summary>
		/// Removes surrounding single quotes and then a trailing '$'. For "'Sheet1$'", start is 1
		/// and length 7; the '$' at index 7 cuts length to 6, giving "Sheet1". "Sheet1$" also gives
		/// "Sheet1".
		/// </summary>
		public static String TrimExcelName (String name)
		{
			if (String.IsNullOrEmpty(name))
			{
				return name;
			}
			Int32 start = 0;
			Int32 length = name.Length;
			if (name[0] == '\'' && name[name.Length - 1] == '\'')
			{
				start++;
				length -= 2;
			}
			if (name.Length >= 3 && name[length + start - 1] == '$')
			{
				length--;
			}
			if (name.Length >= length)
			{
				return name.Substring(start, length);
			}
			return name;
		}

		/// <summary>
		/// Strips a '#' followed by a three-character suffix, the form CsvDatabaseAdapter gives
		/// table names. "orders#csv" becomes "orders", while "orders#xlsx" or a name without '#'
		/// comes back unchanged.
		/// </summary>
		public static String TrimCsvName (String name)
		{
			if (String.IsNullOrEmpty(name))
			{
				return name;
			}
			Int32 index = name.IndexOf('#');
			if (index < 0 || index != name.Length - 4)
			{
				return name;
			}
			return name.Substring(0, name.Length - 4);
		}
	}
}

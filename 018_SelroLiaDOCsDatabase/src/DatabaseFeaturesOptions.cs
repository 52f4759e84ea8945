/*
 * Holds process-wide batch limits (rows per insert, delete, check-out and check-in, plus batch
 * query text length) as static properties that start at built-in defaults. ReloadAppConfiguration
 * replaces them with settings read from the given assembly's configuration, passing each default
 * to GetInt32Setting and bounding the result with IntHelper.Clamp. Until it is called, readers see
 * the defaults.
 */
using System.Reflection;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Configuration;

namespace SelroLia.DOCs.Database {
	/// <summary>
	/// Хелпер для получения настроек из файла конфигурации
	/// </summary>
	internal class DatabaseFeaturesOptions
	{
		/// <summary>
		/// These initializers can name constants declared further down because const values are
		/// resolved at compile time.
		/// </summary>
		public static int MaxRowsPerInsert { get; private set; } = _maxRowsPerInsertDefaultValue;
		public static int MaxRowsPerInsertAll { get; private set; } = _maxRowsPerInsertAllDefaultValue;
		public static int MaxRowsPerInsertIntoTempTables { get; private set; } = _maxRowsPerInsertIntoTempTablesDefaultValue;
		public static int MaxRowsPerDelete { get; private set; } = _maxRowsPerDeleteDefaultValue;
		public static int MaxRowsPerCheckOut { get; private set; } = _maxRowsPerCheckOutDefaultValue;
		public static int MaxRowsPerCheckIn { get; private set; } = _maxRowsPerCheckInDefaultValue;
		public static int MaxBatchQueryTextLength { get; private set; } = _maxBatchQueryTextLength;

		/// <summary>
		/// Each default lies inside the bounds ReloadAppConfiguration passes to Clamp, so a default
		/// falls within range.
		/// </summary>
		private const int _maxRowsPerInsertDefaultValue = 1000;
		private const int _maxRowsPerInsertAllDefaultValue = 1000;
		private const int _maxRowsPerInsertIntoTempTablesDefaultValue = 1000;
		private const int _maxRowsPerDeleteDefaultValue = 1000;
		private const int _maxRowsPerCheckOutDefaultValue = 1000;
		private const int _maxRowsPerCheckInDefaultValue = 1000;
		private const int _maxBatchQueryTextLength = 7500000;

		public static void ReloadAppConfiguration(Assembly assembly)
		{
			ConfigurationManagerHelper helper = new ConfigurationManagerHelper(assembly);

			// Row limits are clamped with bounds 100 and 20000, so a configured 50 is raised to
			// 100.
			MaxRowsPerInsert = IntHelper.Clamp(helper.GetInt32Setting("MaxRowsPerInsert", _maxRowsPerInsertDefaultValue), 100, 20000);
			MaxRowsPerInsertAll = IntHelper.Clamp(helper.GetInt32Setting("MaxRowsPerInsertAll", _maxRowsPerInsertAllDefaultValue), 100, 20000);
			MaxRowsPerInsertIntoTempTables = IntHelper.Clamp(helper.GetInt32Setting("MaxRowsPerInsertIntoTempTables", _maxRowsPerInsertIntoTempTablesDefaultValue), 100, 20000);
			MaxRowsPerDelete = IntHelper.Clamp(helper.GetInt32Setting("MaxRowsPerDelete", _maxRowsPerDeleteDefaultValue), 100, 20000);
			MaxRowsPerCheckOut = IntHelper.Clamp(helper.GetInt32Setting("MaxRowsPerCheckOut", _maxRowsPerCheckOutDefaultValue), 100, 20000);
			MaxRowsPerCheckIn = IntHelper.Clamp(helper.GetInt32Setting("MaxRowsPerCheckIn", _maxRowsPerCheckInDefaultValue), 100, 20000);
			// Query text length uses wider bounds, 3750000 to 15000000, around its 7500000
			// default.
			MaxBatchQueryTextLength = helper.GetInt32Setting("MaxBatchQueryTextLength", _maxBatchQueryTextLength);
			MaxBatchQueryTextLength = IntHelper.Clamp(MaxBatchQueryTextLength, 3750000, 15000000);
		}
	}
}

using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Per-engine limits and capability flags. The flags default to false except Trim, and derived
	/// engines override them. Row batch sizes come from DatabaseFeaturesOptions.
	/// </summary>
	public abstract class DatabaseFeatures
	{
		protected const int MaxPlatformQueryTextLength = 268435456;

		protected DatabaseFeatures(DatabaseGateway databaseGateway)
		{
			DatabaseGateway = databaseGateway;
		}

		public abstract int MaxColumnsInSelectCount { get; }

		public DatabaseGateway DatabaseGateway { get; }

		public virtual bool IsSupported_AlterIfExists => false;

		public virtual bool IsSupported_CaseInsensitiveStrings => false;

		public virtual bool IsSupported_DropIfExists => false;

		public virtual bool IsSupported_IncludeInIndexes => false;

		public virtual bool IsSupported_Sequences => false;

		public virtual bool IsSupported_SequencesReset => false;

		public virtual bool IsSupported_TypedSequences => false;

		public virtual bool IsSupported_FieldDefaultValueFromSequence => false;

		public virtual bool IsSupported_Trim => true;

		public virtual bool IsSupported_VirtualColumns => false;

		public virtual bool IsSupported_IndexesOnExpressions => false;

		public virtual bool IsSupported_CaseInsensitiveCollation => false;

		public virtual int MaxInListItemsCount => 25000;

		public virtual int MaxInsertPlainValueSize => 65543;

		public virtual int MaxQueryParameters => 2000;

		public virtual int MaxTermParameters => 50;

		public virtual int MaxQueryTextLength => 4000;

		/// <summary>
		/// Static and not virtual, so every engine shares the single configured value.
		/// </summary>
		internal static int MaxBatchQueryTextLength => DatabaseFeaturesOptions.MaxBatchQueryTextLength;

		public virtual int MaxRecursion => 1000;

		/// <summary>
		/// These batch sizes read the static options each time, so a configuration reload takes
		/// effect without rebuilding this object.
		/// </summary>
		public virtual int MaxRowsPerInsert => DatabaseFeaturesOptions.MaxRowsPerInsert;

		public virtual int MaxRowsPerInsertAll => DatabaseFeaturesOptions.MaxRowsPerInsertAll;

		public virtual int MaxRowsPerInsertIntoTempTables => DatabaseFeaturesOptions.MaxRowsPerInsertIntoTempTables;

		public virtual int MaxRowsPerDelete => DatabaseFeaturesOptions.MaxRowsPerDelete;

		/// <summary>
		/// Возвращает количество условий перечисления "WHERE [Table].[Fld] IN ('Value1'...'ValueN')". По-умолчанию 500
		/// </summary>
		public virtual int MaxValuesForLinksReader => 500;

		/// <summary>
		/// Возвращает размер среза для выполнения штатной команды "проверки ссылок на удаление" в БД. По умолчанию 980 колонок
		/// </summary>
		public virtual int MaxColumnsCountInView => 980;

		/// <summary>
		/// Пакет обновления объектов автоматической интеграции при модификации
		/// </summary>
		public virtual int MaxRowsPerCheckOut => DatabaseFeaturesOptions.MaxRowsPerCheckOut;

		/// <summary>
		/// Пакет обновления объектов автоматической интеграции при снятии блокировки
		/// </summary>
		public virtual int MaxRowsPerCheckIn => DatabaseFeaturesOptions.MaxRowsPerCheckIn;

		public virtual int MinBulkOperationRows => 25;

		/// <summary>
		/// Признак поддержки полями таблиц денормализации
		/// В Oracle версии 11 и младше есть свои особенности по хранению индексов.
		/// Данный признак относится как к виртуальным колонкам, так и индексам по выражениям.
		/// </summary>
		public bool SupportsFieldNormalization => IsSupported_VirtualColumns || IsSupported_IndexesOnExpressions;

		/// <summary>
		/// Признак версии СУБД Oracle 11 либо ниже, по умолчанию false
		/// </summary>
		public virtual bool IsOracleVersion11OrLower => false;

		public virtual bool IsOracleVersion12OrHigher => false;

		public virtual SystemVariables SystemVariables
		{
			// System variables are cached per connection string in a process-wide map. Gateways
			// that share a connection string share the entry. Returns null until something has
			// been stored for it.
			get => GetSystemVariables(DatabaseGateway.ConnectionString);
			// Throws when the connection string is empty or the value is null.
			set => SetSystemVariables(DatabaseGateway.ConnectionString, value);
		}

		public virtual void CopyDatabaseVariables(DatabaseGateway database)
		{
			if (database is null)
			{
				throw new System.ArgumentNullException(nameof(database));
			}

			// A source with no connection string is skipped silently. Reading its variables would
			// throw.
			if (string.IsNullOrEmpty(database.ConnectionString))
			{
				return;
			}

			var databaseVariables = database.Features.SystemVariables;
			// Only a non-null result is copied, because the setter rejects null.
			if (databaseVariables != null)
			{
				SystemVariables = databaseVariables;
			}
		}

		/// <summary>
		/// Загрузка переменных препроцессора СУБД в зависимости от того, к какой СУБД мы подключаемся и какой базе данных
		/// Если databaseName = "", то получаем имя базы данных из подключения
		/// </summary>
		public virtual Dictionary<string, object> GetPreprocessorVariables(string databaseName = "")
		{
			return new Dictionary<string, object>();
		}

		public abstract void ReloadDatabaseVariables(string databaseName = "");

		internal static SystemVariables GetSystemVariables(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				throw new System.ArgumentNullException(nameof(connectionString));
			}

			// A missing key returns null rather than throwing.
			if (!_systemVariablesMap.TryGetValue(connectionString, out var systemVariables))
			{
				return null;
			}

			return systemVariables;
		}

		internal static void SetSystemVariables(string connectionString, SystemVariables systemVariables)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				throw new System.ArgumentNullException(nameof(connectionString));
			}

			// Last write wins. The map key is the connection string, compared with the
			// dictionary's default string comparer.
			_systemVariablesMap[connectionString] = systemVariables ?? throw new System.ArgumentNullException(nameof(systemVariables));
		}

		private static readonly ConcurrentDictionary<string, SystemVariables> _systemVariablesMap = new ConcurrentDictionary<string, SystemVariables>();
	}
}

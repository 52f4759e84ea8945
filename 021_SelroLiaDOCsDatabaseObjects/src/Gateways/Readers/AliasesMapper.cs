namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Extensions;

	/// <summary>
	/// Maps aliases longer than the Oracle name limit to short "ora_N" names. On other servers
	/// aliases are returned unchanged.
	/// </summary>
	internal sealed class AliasesMapper
	{
		#region Fields
		/// <summary>
		/// Shared by all instances, so "ora_N" numbers are unique across the process, not per
		/// query.
		/// </summary>
		private static Int64 _newID;
		#endregion Fields

		#region Properties

		public static Int64 NewID
		{
			// Interlocked makes the counter safe across threads. The dictionaries below are not
			// guarded.
			get { return Interlocked.Increment(ref _newID); }
		}

		/// <summary>
		/// Список неизменяемых алиасов.
		/// </summary>
		public HashSet<string> ConstAliases { get; } = new HashSet<string>();

		/// <summary>
		/// Словарь алиасов и сформированных для них номеров.
		/// </summary>
		public Dictionary<string, Int64> DynamicAliases { get; } = new Dictionary<string, Int64>();

		#endregion Properties

		#region Constructor

		public AliasesMapper(DatabaseGateway database)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
		}

		#endregion Constructor

		#region Properties

		public DatabaseGateway Database { get; }

		/// <summary>
		/// Преобразованные алиасы.
		/// </summary>
		public Dictionary<string, string> RemappedAliases { get; private set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// RemappedAliases is not cleared here, so earlier remappings still apply after Clear.
		/// </summary>
		public void Clear()
		{
			ConstAliases.Clear();
			DynamicAliases.Clear();
		}

		/// <summary>
		/// Добавить фиксированный алиас.
		/// </summary>
		/// <param name="alias">Фиксированный алиас.</param>
		/// <returns>Было ли добавление успешно завершено.</returns>
		public Boolean AddConstantAlias(string alias)
		{
			if (String.IsNullOrEmpty(alias))
				throw new ArgumentNullException(nameof(alias));

			return ConstAliases.Add(alias);
		}

		/// <summary>
		/// Обыкновенное сохранение алиаса.
		/// </summary>
		/// <param name="alias">Алиас на переопределение.</param>
		/// <param name="remappedAlias">Используемый псевдоним.</param>
		public void RemapAlias(string alias, string remappedAlias)
		{
			// A null or empty alias, or one that maps to itself, is not recorded.
			if (String.IsNullOrEmpty(alias)
				|| String.Compare(alias, remappedAlias) == 0)
				return;

			if (RemappedAliases == null)
				RemappedAliases = new Dictionary<string, string>();

			RemappedAliases[alias] = remappedAlias;
		}

		/// <summary>
		/// Получить новый алиас старого, если преобразование уже случилось.
		/// </summary>
		/// <param name="alias">Алиас на проверку.</param>
		/// <returns>Новый алиас, если в рамках текущего запроса было преобразование алиасов, иначе пустую строку.</returns>
		public String GetRemappedAlias(String alias)
		{
			if (RemappedAliases != null
				&& RemappedAliases.TryGetValue(alias, out string remappedAlias))
				return remappedAlias;

			return String.Empty;
		}

		/// <summary>
		/// Получить новый алиас старого, если преобразование уже случилось.
		/// </summary>
		/// <param name="alias">Алиас на проверку.</param>
		/// <returns>Новый алиас, если в рамках текущего запроса было преобразование алиасов, иначе переданный алиас.</returns>
		public String GetDefaultOrRemappedAlias(String alias)
		{
			if (RemappedAliases != null
				&& RemappedAliases.TryGetValue(alias, out string remappedAlias))
				return remappedAlias;

			return alias;
		}

		/// <summary>
		/// Попытаться получить измененный под существующие ограничения алиас.
		/// </summary>
		/// <param name="alias">Исходный алиас.</param>
		/// <returns>Уже измененный алиас или, если не прокатило, новый.</returns>
		public String TryRemapAlias(String alias)
		{
			// Constant aliases are never remapped, even when they are too long.
			if (Database.DatabaseServer != DatabaseServerType.Oracle)
				return alias;

			if (ConstAliases != null && ConstAliases.Contains(alias))
				return alias;

			// Принудительное преобразование алиаса.
			Func<string> remappedAlias = () =>
			{
				// A remapping already recorded wins, so one long alias always gets the same short
				// name.
				var newAlias = GetRemappedAlias(alias);
				if (!String.IsNullOrEmpty(newAlias))
					return newAlias;

				newAlias = GetOracleItemAlias(alias);
				// If the alias already fits the limit, GetOracleItemAlias returns it unchanged,
				// and nothing is recorded.
				if (String.Compare(alias, newAlias, StringComparison.OrdinalIgnoreCase) == 0)
					return alias;

				RemapAlias(alias, newAlias);
				return newAlias;
			};

			return remappedAlias();
		}

		private String GetOracleItemAlias(String alias)
		{
			if (Database.DatabaseServer != DatabaseServerType.Oracle
				|| String.IsNullOrEmpty(alias)
				|| ConstAliases.Contains(alias))
				return alias;

			// The limit depends on the server version.
			Int32 maxLen = Database.DatabaseServer.GetSystemObjectNameMaxLen(Database.ServerVersion);
			if (alias.Length <= maxLen)
				return alias;

			// Example: with a 30-character limit, a 35-character alias becomes "ora_17" if the
			// counter gives 17.
			return String.Format("{0}_{1}", "ora", GetOrAddOracleAlias(alias));
		}

		private Int64 GetOrAddOracleAlias(string alias)
		{
			if (String.IsNullOrEmpty(alias))
				return 0;

			// The number is taken once per alias and then reused. Clear resets this map, so a
			// later call may take a new number.
			if (!DynamicAliases.ContainsKey(alias))
				DynamicAliases[alias] = NewID;

			return DynamicAliases[alias];
		}

		#endregion Methods
	}
}

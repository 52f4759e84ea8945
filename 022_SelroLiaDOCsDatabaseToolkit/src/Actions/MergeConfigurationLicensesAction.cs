/*
 * Rebuilds the configuration-user-license table by mapping old license ids to new ones. All rows
 * are read into memory, and each license id is replaced through a one-to-one map or expanded
 * through a one-to-many map. Duplicate rows are then removed. Finally the whole table is deleted
 * and the resulting rows are inserted again.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.DatabaseObjects;
	using static SelroLia.DOCs.DatabaseObjects.Fields;
	using SelroLia.DOCs.DatabaseToolkit.Properties;

	/// <summary>
	/// Исправляет устаревшие данные системной таблицы среда-пользователь-лицензия для форматов конфигураций 15.0 и ранее
	/// </summary>
	/// <seealso cref="SelroLia.DOCs.DatabaseToolkit.Actions.SetupAction" />
	public class MergeConfigurationLicensesAction : SetupAction
	{
		public MergeConfigurationLicensesAction()
			: base(Properties.Resources.MergeConfigurationLicensesAction)
		{
		}

		#region LicenseInfo

		/// <summary>
		/// One table row, whose LicenseId is changed in place while mapping.
		/// </summary>
		private class LicenseInfo
		{
			public int ConfigurationId;
			public int LicenseId;
			public int UserId;

			public class LicenseInfoEqualityComparer : IEqualityComparer<LicenseInfo>
			{
				public bool Equals(LicenseInfo x, LicenseInfo y)
				{
					// A null on either side counts as unequal, even when both sides are null.
					if (x == null || y == null)
						return false;
					return x.ConfigurationId == y.ConfigurationId
					       && x.LicenseId == y.LicenseId
					       && x.UserId == y.UserId;
				}

				public int GetHashCode(LicenseInfo obj)
				{
					// XOR of the three ids, so equal rows always get equal hashes, which is what
					// Distinct relies on.
					return obj.ConfigurationId ^ obj.LicenseId ^ obj.UserId;
				}
			}
		}

		#endregion

		#region Словарь единственных замен типов лицензий

		/// <summary>
		/// Old id to new id, applied once and not chained: a row with license 1 becomes 12 and is
		/// not then taken on to 22 by the 12 entry. Ids 6 and 8 have no entry here, so they reach
		/// the complex map.
		/// </summary>
		private readonly Dictionary<int, int> _singleReplacementLicenseMap =
			new Dictionary<int, int>
			{
				{ 0, 0},
				{ 1, 12},
				{ 2, 13},
				{ 3, 15},
				{ 4, 16},
				{ 5, 33},

				{ 7, 18},
				{ 9, 20},
				{ 10, 19},
				{ 11, 35},
				{ 12, 22},
				{ 13, 23},
				{ 14, 24},
				{ 15, 25},
				{ 16, 1},
				{ 17, 2},
				{ 18, 3},
				{ 19, 6},
				{ 20, 7},
				{ 21, 8},
				{ 22, 4},
				{ 23, 34},
				{ 24, 9},
				{ 25, 10},
				{ 26, 11},
				{ 27, 21},
				{ 28, 5},
				{ 29, 27},
				{ 30, 28},
				{ 31, 29},
				{ 32, 30},
				{ 33, 31},
				{ 34, 32},
				{ 35, 26},
			};

		#endregion

		#region Словарь множественных замен типов лицензий

		/// <summary>
		/// Old id to several new ids. The first id replaces the row's own id, and each further id
		/// becomes an extra row for the same configuration and user. Example: license 8 for user 5
		/// yields rows with 14, 4 and 8.
		/// </summary>
		private Dictionary<int, int[]> _complexReplacementLicenseMap = new Dictionary<int, int[]>
		{
			{ 6, new[] { 14, 4} },
			{ 8, new[] { 14, 4, 8} },
		};

		#endregion
		protected override void Run(DatabaseSession session)
		{
			#region Выборка данных

			// Fields are added as ConfigurationID, UserID, LicenseID, which matches the reader
			// indexes 0, 1, 2 used below.
			var sqlData = SelectQueryBuilder.Create(SystemTables.ClientConfigurationLicenses, Database);
			sqlData.AddField(ClientConfigurationLicenses.ConfigurationID);
			sqlData.AddField(ClientConfigurationLicenses.UserID);
			sqlData.AddField(ClientConfigurationLicenses.LicenseID);

			var licInfoList = new List<LicenseInfo>();
			using (var dataReader = sqlData.ExecuteReader())
			{
				while (dataReader.Read())
				{
					licInfoList.Add(new LicenseInfo
					{
						ConfigurationId = dataReader.GetInt32(0),
						UserId = dataReader.GetInt32(1),
						LicenseId = dataReader.GetInt32(2),
					});
				}
			}

			#endregion

			#region Проверка данных на необходимость преобразования

			var resultLicInfoList = new List<LicenseInfo>();

			// Сгруппируем лицензии по конфигурации и пройдемся по лицензиям конфигурации. Если найдется лицензия из списка устаревших лицензий, то заменим её
			foreach (var group in licInfoList.GroupBy(licInfo => licInfo.ConfigurationId))
			{
				foreach (var licInfo in group)
				{
					// License 0 is kept unchanged before any map lookup.
					if (licInfo.LicenseId == 0)
					{
						resultLicInfoList.Add(licInfo);
						continue;
					}

					int singleReplacementFlag;
					if (_singleReplacementLicenseMap.TryGetValue(licInfo.LicenseId, out singleReplacementFlag))
					{
						licInfo.LicenseId = singleReplacementFlag;
						resultLicInfoList.Add(licInfo);
						continue;
					}

					int[] complexReplacementFlags;
					if (_complexReplacementLicenseMap.TryGetValue(licInfo.LicenseId, out complexReplacementFlags))
					{

						licInfo.LicenseId = complexReplacementFlags[0];
						resultLicInfoList.Add(licInfo);

						resultLicInfoList.AddRange(complexReplacementFlags.Skip(1)
							.Select(id => new LicenseInfo
							{
								ConfigurationId = licInfo.ConfigurationId,
								LicenseId = id,
								UserId = licInfo.UserId
							}));
						continue;
					}

					// Ids found in neither map are kept as they are.
					resultLicInfoList.Add(licInfo);
				}
			}

			// Mapping can create duplicates. For example, a user holding both 6 (giving 14 and 4)
			// and 22 (giving 4) would otherwise get license 4 twice in the same configuration.
			resultLicInfoList = resultLicInfoList.Distinct(new LicenseInfo.LicenseInfoEqualityComparer()).ToList();

			#endregion

			#region Запись данных

			// Every row is deleted, and the table is then rebuilt entirely from resultLicInfoList.
			DeleteQueryBuilder.Create(SystemTables.ClientConfigurationLicenses, Database).ExecuteNonQuery(false);

			// The field order here must match the argument order of AddRow below: configuration,
			// license, user.
			var insert = new InsertMultipleRowsQueryBuilder(SystemTables.ClientConfigurationLicenses, Database);
			insert.AddField(ClientConfigurationLicenses.ConfigurationID);
			insert.AddField(ClientConfigurationLicenses.LicenseID);
			insert.AddField(ClientConfigurationLicenses.UserID);
			foreach (var licInfo in resultLicInfoList)
				insert.AddRow(licInfo.ConfigurationId, licInfo.LicenseId, licInfo.UserId);

			// With no rows the insert is skipped, so the table stays empty.
			if (resultLicInfoList.Count != 0)
				insert.ExecuteNonQuery(false);

			#endregion
		}
	}
}

/*
 * Rewrites every row of the client configuration license table so that its license IDs follow the
 * numbering in the replacement maps. Run reads all (configuration, user, license) rows into
 * LicenseInfo objects and maps each license ID through the single map or expands it through the
 * complex map. It then removes duplicate rows with LicenseInfoEqualityComparer, deletes every row
 * of the table and inserts the resulting list. The delete always runs, while the insert runs only
 * when the list is non-empty.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class MergeConfigurationLicensesAction : SetupAction
	{
		/// <summary>
		/// Таблица замены лицензий, которые не входят в единую систему лицензирования SelroLia DOCs
		/// Ключ - ID старой лицензии
		/// Значение - ID лицензии из таблицы SELROLIA_DOCS_LICENSING, которая соответсвует старой
		/// </summary>
		private readonly Dictionary<int, int> _singleReplacementLicenseMap = new Dictionary<int, int>
		(
			new Dictionary<int, int>
			{
				{0, 0},
				{1, 12},
				{2, 13},
				{3, 15},
				{4, 16},
				{5, 33},
				{7, 18},
				{9, 20},
				{10, 19},
				{11, 35},
				{12, 22},
				{13, 23},
				{14, 24},
				{15, 25},
				{16, 1},
				{17, 2},
				{18, 3},
				{19, 6},
				{20, 7},
				{21, 8},
				{22, 4},
				{23, 34},
				{24, 9},
				{25, 10},
				{26, 11},
				{27, 21},
				{28, 5},
				{29, 27},
				{30, 28},
				{31, 29},
				{32, 30},
				{33, 31},
				{34, 32},
				{35, 26}
			}
		);

		/// <summary>
		/// Old licenses that expand into several new ones. The first ID replaces the license in the
		/// existing row, and each further ID becomes an extra row with the same configuration and
		/// user. For example, old 8 yields rows with 14, 4 and 8.
		/// </summary>
		private readonly Dictionary<int, int[]> _complexReplacementLicenseMap = new Dictionary<int, int[]>
		(
			new Dictionary<int, int[]>
			{
				{6, new[] {14, 4}},
				{8, new[] {14, 4, 8}}
			}
		);

		public MergeConfigurationLicensesAction() : base(Texts.MergeConfigurationLicensesAction)
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var selectQuery = SelectQueryBuilder.Create(SystemTables.ClientConfigurationLicenses, Database)
			   .AddField(ClientConfigurationLicenses.ConfigurationID)
			   .AddField(ClientConfigurationLicenses.UserID)
			   .AddField(ClientConfigurationLicenses.LicenseID);

			var currentLicenses = new List<LicenseInfo>();
			using (var reader = selectQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					currentLicenses.Add(new LicenseInfo
					{
						ConfigurationId = reader.GetInt32(0),
						UserId = reader.GetInt32(1),
						LicenseId = reader.GetInt32(2)
					});
				}
			}

			var newLicenses = new List<LicenseInfo>();
			// Grouping by configuration only changes the order in which rows are visited; each row
			// is still handled on its own.
			foreach (var configurationGroup in currentLicenses.GroupBy(licInfo => licInfo.ConfigurationId))
			{
				foreach (var licInfo in configurationGroup)
				{
					// License 0 is kept as is, without consulting either map.
					if (licInfo.LicenseId == 0)
					{
						newLicenses.Add(licInfo);
						continue;
					}

					// Если есть простая замена, заменяем ID лицензии в старой записи
					if (_singleReplacementLicenseMap.TryGetValue(licInfo.LicenseId, out int replacementLicense))
					{
						// The LicenseInfo object is changed in place and reused in newLicenses, so
						// currentLicenses and newLicenses share it.
						licInfo.LicenseId = replacementLicense;
						newLicenses.Add(licInfo);
						continue;
					}

					// Если старую лицензию надо заменить на сразу несколько, то создаём новые записи и удаляем старую
					if (_complexReplacementLicenseMap.TryGetValue(licInfo.LicenseId, out int[] replacementLicenses))
					{
						licInfo.LicenseId = replacementLicenses[0];
						newLicenses.Add(licInfo);

						// The extra rows are built after licInfo.LicenseId has already been
						// replaced; only ConfigurationId and UserId are copied from it.
						newLicenses.AddRange(
						   replacementLicenses.Skip(1).Select(id => new LicenseInfo {ConfigurationId = licInfo.ConfigurationId, LicenseId = id, UserId = licInfo.UserId})
						);
						continue;
					}

					// Если нет ни простой ни сложной замены,то добавляем в новый список без обработки
					newLicenses.Add(licInfo);
				}
			}

			// Удаляем дубликаты
			newLicenses = newLicenses.Distinct(new LicenseInfo.LicenseInfoEqualityComparer()).ToList();

			// Очищаем таблицу и записываем новые данные
			DeleteQueryBuilder.Create(SystemTables.ClientConfigurationLicenses, Database).ExecuteNonQuery(false, IsolationLevel.Unspecified);
			// Fields are added in the order ConfigurationID, LicenseID, UserID, and the AddRow
			// arguments must follow that order, which differs from the column order of the select.
			var insertQuery = new InsertMultipleRowsQueryBuilder(SystemTables.ClientConfigurationLicenses, Database, 9, 4);
			insertQuery.AddField(ClientConfigurationLicenses.ConfigurationID);
			insertQuery.AddField(ClientConfigurationLicenses.LicenseID);
			insertQuery.AddField(ClientConfigurationLicenses.UserID);

			// newLicenses is already deduplicated on all three fields. So when two old licenses of
			// one user and configuration map to the same new ID, only one row is written. For
			// example, old 6 gives 14 and 4, and old 22 also gives 4.
			foreach (LicenseInfo licInfo in newLicenses)
			{
				insertQuery.AddRow(licInfo.ConfigurationId, licInfo.LicenseId, licInfo.UserId);
			}

			// Skipped when the list is empty, so no insert with zero rows is executed.
			if (newLicenses.Count != 0)
			{
				insertQuery.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		public override string ActionComment => Texts.MergeConfigurationLicensesAction;

		/// <summary>
		/// Mutable holder for one table row; its fields are read from the table and written back
		/// after remapping.
		/// </summary>
		private class LicenseInfo
		{
			public int ConfigurationId;
			public int UserId;
			public int LicenseId;

			public class LicenseInfoEqualityComparer : IEqualityComparer<LicenseInfo>
			{
				/// <summary>
				/// Returns false if either side is null, even when both are; otherwise all three
				/// fields must match.
				/// </summary>
				public bool Equals(LicenseInfo x, LicenseInfo y)
				{
					if (x == null || y == null)
					{
						return false;
					}
					return x.ConfigurationId == y.ConfigurationId && x.LicenseId == y.LicenseId && x.UserId == y.UserId;
				}

				/// <summary>
				/// The hash is the XOR of the three fields, so rows such as (1,2,3) and (3,2,1)
				/// share a hash and are told apart only by Equals.
				/// </summary>
				public int GetHashCode(LicenseInfo obj)
				{
					return obj.ConfigurationId ^ obj.LicenseId ^ obj.UserId;
				}
			}
		}
	}
}

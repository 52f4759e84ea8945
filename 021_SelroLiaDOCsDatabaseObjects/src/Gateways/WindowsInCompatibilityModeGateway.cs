/*
 * Stores and reads the set of view GUIDs kept in the compatibility-mode system table, and resolves
 * each GUID to a window record. Reading first pulls the stored GUIDs, then looks them up in
 * parameter groups and, for any not found there, in working pages, tagging found rows with type 1
 * or 2 respectively. GUIDs found in neither table get a placeholder with Id 0 and type 0. Writing
 * replaces the whole table: it truncates and reinserts the distinct GUIDs in one batch, or only
 * truncates when the list is null or empty.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;


	public class WindowsInCompatibilityModeGateway : Gateway
	{
		public WindowsInCompatibilityModeGateway(DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		#region Методы.

		public List<Guid> GetWindowsInCompatibilityModeGuids()
		{
			var query = SelectQueryBuilder.Create(SystemTables.WindowsInCompatibilityMode, Database);

			query.AddField(Fields.WindowsInCompatibilityMode.ViewID);

			using(new DatabaseSession(Database))
			{
				return query.ExecuteList<Guid>(0, false);
			}
		}

		public List<CompatibilityWindow> GetWindowsInCompatibilityMode()
		{
			var ids = GetWindowsInCompatibilityModeGuids();

			// An empty table returns early, which also avoids building a one-of filter with no
			// values.
			if(ids.Count == 0)
			{
				return new List<CompatibilityWindow>(0);
			}

			var query = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database);

			query.AddField(Fields.ParameterGroups.PK);
			query.AddField(Fields.ParameterGroups.Guid);
			query.Where.AddOneOfTerm(Fields.ParameterGroups.Guid, ids);

			var windows = new List<CompatibilityWindow>(ids.Count);

			using(new DatabaseSession(Database))
			{
				using(var reader = query.ExecuteReader())
				{
					while(reader.Read())
					{
						windows.Add(new CompatibilityWindow
						{
							Id = reader.GetInt32(0),
							Guid = reader.GetGuid(1),
							TypeId = 1
						});
					}
				}

				// When every GUID was found as a parameter group the counts match, so the
				// working-pages lookup is skipped.
				if(ids.Count == windows.Count)
				{
					return windows;
				}

				var idsToFind = ids.Except(windows.Select(w => w.Guid)).ToList();

				query = SelectQueryBuilder.Create(SystemTables.WorkingPages, Database);

				query.AddField(Fields.WorkingPages.PK);
				query.AddField(Fields.WorkingPages.Guid);
				query.Where.AddOneOfTerm(Fields.WorkingPages.Guid, idsToFind);

				using(var reader = query.ExecuteReader())
				{
					while(reader.Read())
					{
						windows.Add(new CompatibilityWindow
						{
							Id = reader.GetInt32(0),
							Guid = reader.GetGuid(1),
							TypeId = 2
						});
					}
				}

				if(ids.Count == windows.Count)
				{
					return windows;
				}
			}

			// Example: three stored GUIDs with one parameter-group match and one working-page
			// match leave one GUID, added with Id 0 and type 0.
			var uids = ids.Except(windows.Select(w => w.Guid)).ToList();

			foreach(var id in uids)
			{
				windows.Add(new CompatibilityWindow
				{
					Id = 0,
					Guid = id,
					TypeId = 0
				});
			}

			return windows;
		}

		public void SetWindowsInCompatibilityMode(List<Guid> ids)
		{
			if(ids != null && ids.Count > 0)
			{
				Batch batch = new Batch(Database);

				batch.AddQuery(TruncateQueryBuilder.Create(SystemTables.WindowsInCompatibilityMode, Database));

				var query = new InsertMultipleRowsQueryBuilder(SystemTables.WindowsInCompatibilityMode, Database, 9, 4);
				query.AddField(Fields.WindowsInCompatibilityMode.ViewID);

				// Distinct keeps the same GUID from being inserted twice.
				foreach(var id in ids.Distinct())
				{
					query.AddRow(query.Escape(id));
				}
				batch.AddQuery(query);

				using(new DatabaseSession(Database))
				{
					batch.Execute("WindowsInCompatibilityMode_SetViews", System.Data.IsolationLevel.Unspecified);
				}
			}
			else
			{
				var query = TruncateQueryBuilder.Create(SystemTables.WindowsInCompatibilityMode, Database);
				using(new DatabaseSession(Database))
				{
					query.ExecuteNonQuery(false, System.Data.IsolationLevel.Unspecified);
				}
			}
		}

		#endregion
	}
}

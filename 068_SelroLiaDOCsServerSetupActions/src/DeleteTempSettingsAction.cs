/*
 * Removes duplicate shared settings rows, keeping the row with the highest Id in each duplicate
 * group. One grouped query finds the groups of rows with GroupID above zero and UserID zero that
 * share the same seven key columns. For each such group, a delete of all its rows except the last
 * by Id is added to a batch. If any deletes were added, an index rebuild of the settings table
 * follows them in the same batch, which runs under a long command timeout.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System;
	using System.Data;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Structure;
	using SelroLia.DOCs.DatabaseObjects;
	using static SelroLia.DOCs.DatabaseObjects.Fields;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	public class DeleteTempSettingsAction : SetupAction
	{
		public DeleteTempSettingsAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var query = SelectQueryBuilder.Create(SystemTables.Settings, Database)
				.AddField(Settings.GroupID)
				.AddField("GroupIndex")
				.AddField("ModeTypeId")
				.AddField(Settings.ObjectID)
				.AddField("ReportTypeId")
				.AddField("ObjectTypeID")
				.AddField("Type")
				.AddField(SysFunc.Count(Field("Id")))
				.WithTerm(Settings.GroupID, ">", 0)
				.WithTerm(Settings.UserID, "=", 0)
				.AddGroup(Settings.GroupID)
				.AddGroup("GroupIndex")
				.AddGroup("ModeTypeId")
				.AddGroup(Settings.ObjectID)
				.AddGroup("ReportTypeId")
				.AddGroup("ObjectTypeID")
				.AddGroup("Type");
			// HAVING count > 1 makes the reader return only duplicated groups, and the count comes
			// back as column 7.
			query.Having.AddTerm(SysFunc.Count(Field("Id")), ">", 1);

			var batch = new Batch(Database);

			// Reader columns follow the AddField order: 0 to 6 are the grouping columns, where
			// Type is read as a Guid, and 7 is the row count.
			using (var reader = query.ExecuteReader())
				while (reader.Read())
				{
					var select = SelectQueryBuilder.Create(SystemTables.Settings, Database)
						.AddField("Id")
						.WithTerm(Settings.GroupID, "=", reader.GetInt32(0))
						.WithTerm("GroupIndex", "=", reader.GetInt32(1))
						.WithTerm("ModeTypeId", "=", reader.GetInt32(2))
						.WithTerm(Settings.ObjectID, "=", reader.GetInt32(3))
						.WithTerm("ReportTypeId", "=", reader.GetInt32(4))
						.WithTerm("ObjectTypeID", "=", reader.GetInt32(5))
						.WithTerm("Type", "=", Database.Escape(reader.GetGuid(6)))
						.AddOrder(Field("Id"), SortOrder.Ascending);
					// Example: a group with Ids 10, 12 and 15 has a count of 3, so Top is 2 and
					// Ids 10 and 12 are selected for deletion, leaving 15.
					select.Top = reader.GetInt32(7) - 1;

					var delete = DeleteQueryBuilder.Create(SystemTables.Settings, Database);
					delete.Where.AddOneOfTerm(delete.Field("Id"), select);

					batch.AddQuery(delete);
				}

			// With no duplicate groups, both the index rebuild and the batch execution are
			// skipped.
			if (batch.Count == 0)
				return;

			batch.AddQuery(RebuildTableIndexesQueryBuilder.Create(SystemTables.Settings, Database));

			// The database command timeout is held at the long-operation value while the deletes
			// and the rebuild run.
			using (new FixValue<int>(Database, nameof(Database.CommandTimeout), Timeouts.LongOperationTimeout))
				batch.Execute("ClearTempSettings", IsolationLevel.Unspecified);
		}

		public override bool Visible => false;
		public override string ActionComment => Strings.Texts.DeleteTempSettingsAction;
	}
}

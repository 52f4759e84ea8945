using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources.Strings;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Переносит права из таблицы xACLList в таблицу xAccessRights.
	/// </summary>
	public class ConvertOldACLToxAccessRightsAction : SetupAction
	{
		public override bool Visible => true;

		public override string ActionComment => Texts.ConvertOldACLToxAccessRightsAction;

		public ConvertOldACLToxAccessRightsAction()
		{
		}

		/// <summary>
		/// Skips silently when either the old or the new rights table is missing, so the action can
		/// run on any database without failing.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			var db = session.Database;

			var tblOurAccesses = SystemTables.xAccessRights;

			if (!TableExistCache.Instance.CheckTableExists(session.Database, SystemTables.xACLList))
				return;
			if (!TableExistCache.Instance.CheckTableExists(session.Database, tblOurAccesses))
				return;

			#region Первый этап - удаление записей

			// Clears every migrated row but keeps AccessCommand 5 rows, which this action never
			// inserts, so running it again does not duplicate rights.
			var dataDelete = DeleteQueryBuilder.Create(tblOurAccesses, db).DeleteWithRowLock();
			dataDelete.Where.AddTerm(Fields.xAccessRights.AccessCommand, "<>", 5);
			dataDelete.ExecuteNonQuery();

			#endregion

			#region Второй этап - перенос прав

			// Copies each xACLList row. The first selected column is a subquery on AccessGroups,
			// so AccessCommand receives the group's ObjectId, not a column of xACLList.
			var insert = InsertSelectQueryBuilder.Create(db.Naming.GetTableName(tblOurAccesses), db.Naming.GetTableName(SystemTables.xACLList), db);
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.AccessCommand));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.AccessGroupId));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.Id));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.ObjectId));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.Allow));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.ObjectType));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.TimeStamp));

			var selectObject = SelectQueryBuilder.Create(SystemTables.AccessGroups, Database);
			selectObject.AddField(db.Naming.GetFieldName(Fields.AccessGroups.ObjectId));
			selectObject.Where.AddTerm(db.Naming.GetFieldName(Fields.AccessRights.AccessGroupId), "=", insert.Field(db.Naming.GetFieldName(Fields.ParameterGroups.PK)));

			// Select columns must match the insert field order above one to one; reordering either
			// list shifts values into wrong columns.
			insert.Select.AddFieldQuery(selectObject, null);
			insert.Select.AddField(db.Naming.GetFieldName(Fields.AccessRights.AccessGroupId));
			insert.Select.AddField(db.Naming.GetFieldName(Fields.AccessRights.Id));
			insert.Select.AddField(db.Naming.GetFieldName(Fields.AccessRights.ObjectId));
			insert.Select.AddField(db.Naming.GetFieldName(Fields.AccessRights.Allow));
			insert.Select.AddField(db.Naming.GetFieldName(Fields.AccessRights.ObjectType));
			insert.Select.AddField(db.Naming.GetFieldName(Fields.AccessRights.TimeStamp));

			insert.ExecuteNonQuery();

			// Adds one command 7 row per parameter group that has a class, with the class id
			// stored as the access group. Groups with ClassId 0 are skipped.
			insert = InsertSelectQueryBuilder.Create(db.Naming.GetTableName(tblOurAccesses), db.Naming.GetTableName(SystemTables.ParameterGroups), db);
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.AccessCommand));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.AccessGroupId));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.ObjectId));

			insert.Select.AddField("7");
			insert.Select.AddField(db.Naming.GetFieldName(Fields.ParameterGroups.ClassId));
			insert.Select.AddField(db.Naming.GetFieldName(Fields.ParameterGroups.PK));
			insert.Select.Where.AddTerm(Fields.ParameterGroups.ClassId, "<>", 0);

			insert.ExecuteNonQuery();

			#endregion
		}
	}
}

/*
 * Rebuilds xAccessRights from the older xACLList table in two phases, and does nothing unless both
 * tables exist. First it deletes every xAccessRights row except those with AccessCommand 5. Then
 * it copies all xACLList rows across with an insert-select. Finally it adds one row with
 * AccessCommand 7 for each ParameterGroups row that has a nonzero ClassId.
 */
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

		protected override void Run(DatabaseSession session)
		{
			var db = session.Database;

			var tblOurAccesses = SystemTables.xAccessRights;

			if (!TableExistCache.Instance.CheckTableExists(session.Database, "xACLList"))
				return;
			if (!TableExistCache.Instance.CheckTableExists(session.Database, tblOurAccesses))
				return;

			#region Первый этап - удаление записей

			// The delete runs first because the inserts below never check for existing rows.
			// Without it, a repeated run would add the copied rights a second time.
			var dataDelete = DeleteQueryBuilder.Create(tblOurAccesses, db).DeleteWithRowLock();
			dataDelete.Where.AddTerm(db.Naming.GetFieldName("AccessCommand"), "<>", 5);
			dataDelete.ExecuteNonQuery();

			#endregion

			#region Второй этап - перенос прав

			// Insert columns and select items pair up by position. The seven AddInsertField calls
			// and the seven select items below must therefore keep the same order and count.
			var insert = InsertSelectQueryBuilder.Create(db.Naming.GetTableName(tblOurAccesses), db.Naming.GetTableName("xACLList"), db);
			insert.AddInsertField(db.Naming.GetFieldName("AccessCommand"));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.AccessGroupID));
			insert.AddInsertField(db.Naming.GetFieldName("Id"));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.ObjectID));
			insert.AddInsertField(db.Naming.GetFieldName("Allow"));
			insert.AddInsertField(db.Naming.GetFieldName("ObjectType"));
			insert.AddInsertField(db.Naming.GetFieldName("TimeStamp"));

			// This correlated subquery is the first select item, so it fills AccessCommand. It
			// reads ObjectId from AccessGroups for the group whose AccessGroupID equals the outer
			// row's column named by ParameterGroups.PK.
			var selectObject = SelectQueryBuilder.Create(SystemTables.AccessGroups, Database);
			selectObject.AddField(db.Naming.GetFieldName("ObjectId"));
			selectObject.Where.AddTerm(db.Naming.GetFieldName(Fields.AccessRights.AccessGroupID), "=", insert.Field(db.Naming.GetFieldName(Fields.ParameterGroups.PK)));

			insert.Select.AddFieldQuery(selectObject, null);
			insert.Select.AddField(db.Naming.GetFieldName(Fields.AccessRights.AccessGroupID));
			insert.Select.AddField(db.Naming.GetFieldName("Id"));
			insert.Select.AddField(db.Naming.GetFieldName(Fields.AccessRights.ObjectID));
			insert.Select.AddField(db.Naming.GetFieldName("Allow"));
			insert.Select.AddField(db.Naming.GetFieldName("ObjectType"));
			insert.Select.AddField(db.Naming.GetFieldName("TimeStamp"));

			insert.ExecuteNonQuery();

			// The second insert reads ParameterGroups. Each row supplies the literal 7 for
			// AccessCommand, ClassId for AccessGroupID and the row's key for ObjectID; the other
			// xAccessRights columns are left unset here.
			insert = InsertSelectQueryBuilder.Create(db.Naming.GetTableName(tblOurAccesses), db.Naming.GetTableName(SystemTables.ParameterGroups), db);
			insert.AddInsertField(db.Naming.GetFieldName("AccessCommand"));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.AccessGroupID));
			insert.AddInsertField(db.Naming.GetFieldName(Fields.xAccessRights.ObjectID));

			insert.Select.AddField("7");
			insert.Select.AddField(db.Naming.GetFieldName("ClassId"));
			insert.Select.AddField(db.Naming.GetFieldName(Fields.ParameterGroups.PK));
			insert.Select.Where.AddTerm(db.Naming.GetFieldName("ClassId"), "<>", 0);

			insert.ExecuteNonQuery();

			#endregion
		}
	}
}

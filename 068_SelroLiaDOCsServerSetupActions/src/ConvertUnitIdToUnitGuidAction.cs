/*
 * Copies each user's unit GUID into the UnitGuid field of the Parameters table, using the old
 * numeric UnitID column to find the unit. It does nothing unless the Units table exists and both
 * the UnitID and UnitGuid columns are present. It then runs one UPDATE that joins the Units table,
 * matching UnitID to Units.Id, and sets UnitGuid from Units.Guid.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertUnitIdToUnitGuidAction : SetupAction
	{
		public override bool Visible => false;
		
		public override string ActionComment => Strings.Texts.ConvertUnitIdToUnitGuidAction;
		
		public ConvertUnitIdToUnitGuidAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var database = session.Database;

			var usersTableName = SystemTables.Parameters.EnumToString();
			var unitsTableName = "Units";

			var unitIdFieldName = Parameters.UnitGuid.EnumToString();
			var unitGuidFieldName = SystemFields.Guid.EnumToString();
			var idFieldName = SystemFields.Id.EnumToString();
			
			if (!TableExistCache.Instance.CheckTableExists(database, unitsTableName))
			{
				return;
			}

			// Both the legacy UnitID column and the target column must exist; if either is absent,
			// there is nothing to convert or nowhere to write.
			if (!TableColumnsExistCache.Instance.CheckColumnExists(database, usersTableName, "UnitID", true) ||
			    !TableColumnsExistCache.Instance.CheckColumnExists(database, usersTableName, unitIdFieldName, true))
			{
				return;
			}
			
			var databaseUsersTableName = database.Naming.GetTableName(usersTableName);
			var databaseUnitsTableName = database.Naming.GetTableName(unitsTableName);

			// The join fields are qualified with their table names because both tables appear in
			// the same statement.
			var unitIdField = database.Naming.GetFieldName(databaseUsersTableName, "UnitID");
			var unitKeyField = database.Naming.GetFieldName(databaseUnitsTableName, idFieldName);

			var query = UpdateQueryBuilder.Create(databaseUsersTableName, database);
			query.FromTable = databaseUnitsTableName;
			// For example, a row with UnitID 5 gets the Guid of the Units row with Id 5. Rows with
			// UnitID 0 are skipped by the <> 0 term. Rows whose UnitID matches no unit find no
			// join partner and are left unchanged.
			query
				.SetFieldValue(database.Naming.GetFieldName(unitIdFieldName), database.Naming.GetFieldName(databaseUnitsTableName, unitGuidFieldName))
				.WithTerm(unitIdField, "<>", 0)
				.WithTerm(unitIdField, "=", unitKeyField)
				.ExecuteNonQuery();
		}
	}
}

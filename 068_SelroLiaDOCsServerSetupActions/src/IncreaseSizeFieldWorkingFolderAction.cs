/*
 * Resizes the WorkingFolder column of the ClientViews system table to a 1000-character NVarChar
 * and then puts an empty-string default constraint on it. The resize runs through ExecuteNonQuery,
 * while the constraint is added through TryExecuteNonQuery. The constraint name is generated with
 * the "DF_" prefix from the schema, server type, server version, table and field.
 */
using System;
using System.Data;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal sealed class IncreaseSizeFieldWorkingFolderAction : SetupAction
	{
		public IncreaseSizeFieldWorkingFolderAction()
		{
			ActionGuid = new Guid("7E7920FF-E8C2-42F8-BA21-B76FF8A6E967");
			ActionComment = ServerResources.Strings.Texts.FixWorkingFolderDefaultValue;
		}

		protected override void Run(DatabaseSession session)
		{
			string tableName = SystemTables.ClientViews.EnumToString();
			string fieldName = ClientViews.WorkingFolder.EnumToString();

			// Add is false, so the builder alters the existing column instead of adding a new one.
			new AlterFieldQueryBuilder(tableName, fieldName, ParameterTypeId.NVarChar, Database, (string)null)
			{
				Size = 1000,
				Add = false
			}.ExecuteNonQuery(false, IsolationLevel.Unspecified);

			string constraintName = DbSystemObjectsNameFactory.GenerateDefaultConstraintName(Database.Schema, DatabaseServer, Database.ServerVersion, tableName, fieldName, "DF_");
			new AddDefaultConstraintQueryBuilder(tableName, fieldName, constraintName, Database.ValuesManager.EmptyStringValue, Database)
				.TryExecuteNonQuery(false, false, IsolationLevel.Unspecified);
		}
	}
}

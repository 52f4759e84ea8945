/*
 * Links each nomenclature hierarchy record that has no structure type yet to a default structure
 * type. Run first resolves the structure types and nomenclature parameter groups through the
 * gateway, and stops quietly if either one is missing. It then turns the default type's guid into
 * an object id and resolves both physical table names. Finally it formats and executes the INSERT
 * ... SELECT text for the current server type. Because the join keeps only records without a link
 * row, running the action again adds only links that are still missing.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class UpdateStructureTypesInNomenclatureAction : SetupAction
	{
		private static readonly Guid _defaultStructureTypeGuid = new Guid("6dd4ecc3-70bd-407d-8661-e2438c3e7287");

		/// <summary>
		/// In these templates {0} is the hierarchy table, {1} the link table and {2} the default
		/// type id, inlined as a number. Example: hierarchy link ids 5, 5 and 7, with a link row
		/// for 7 already present, insert a single row (5, id).
		/// </summary>
		private const string _mssqlQueryUpdateStructureTypesInNomenclature =
			@"
            INSERT INTO {1} ([NomenclatureLinkId],[StructureTypeId])
            SELECT DISTINCT [NomHierarchy].[s_HierarchyLinkID], {2}
            FROM {0} [NomHierarchy]
            LEFT OUTER JOIN {1}  [StrLnk] ON [StrLnk].[NomenclatureLinkId] = [NomHierarchy].[s_HierarchyLinkID]
            WHERE
                [StrLnk].[StructureTypeId] IS NULL";
		/// <summary>
		/// Same statement for PostgreSQL, with double-quoted identifiers.
		/// </summary>
		private const string _pgQueryUpdateStructureTypesInNomenclature =
			@"
            INSERT INTO {1} (""NomenclatureLinkId"",""StructureTypeId"")
            SELECT DISTINCT ""NomHierarchy"".""s_HierarchyLinkID"", {2}
            FROM {0} ""NomHierarchy""
            LEFT OUTER JOIN {1} ""StrLnk"" ON ""StrLnk"".""NomenclatureLinkId"" = ""NomHierarchy"".""s_HierarchyLinkID""
            WHERE
                ""StrLnk"".""StructureTypeId"" IS NULL";
		/// <summary>
		/// Same statement for Oracle, with unquoted identifiers.
		/// </summary>
		private const string _oracleQueryUpdateStructureTypesInNomenclature =
			@"
            INSERT INTO {1} (NomenclatureLinkId,StructureTypeId)
            SELECT DISTINCT NomHierarchy.s_HierarchyLinkID, {2}
            FROM {0} NomHierarchy
            LEFT OUTER JOIN {1} StrLnk ON StrLnk.NomenclatureLinkId = NomHierarchy.s_HierarchyLinkID
            WHERE
                StrLnk.StructureTypeId IS NULL";

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupGateway = new ParameterGroupsGateway(Database, DefaultSession);

			ParameterGroup structureTypeParameterGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, true, false, true);

			if (structureTypeParameterGroup == null)
				return;

			ParameterGroup nomenclatureParameterGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true, false, true);
			if (nomenclatureParameterGroup == null)
				return;

			// The hierarchy group of the nomenclature group supplies the table used as {0}.
			ParameterGroup nomenclatureHierarchyParameterGroup = parameterGroupGateway.GetHierarchyGroup(((PrimaryKey)nomenclatureParameterGroup.Key).Id, true);

			var referenceGateway = new ReferenceGateway(parameterGroupGateway, structureTypeParameterGroup);
			// The id found for the default guid is used as {2}.
			int defaultStructureTypeIdHierarchylink = referenceGateway.GetObjectIdByGuid(_defaultStructureTypeGuid);

			string nomenclatureHierarchyPgTable = Database.Naming.GetTableName(nomenclatureHierarchyParameterGroup.TableName);
			string structurntypelinkTable = Database.Naming.GetTableName(SystemTables.UsingInStructures);

			string query;
			switch (DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					{
						query = String.Format(_mssqlQueryUpdateStructureTypesInNomenclature, nomenclatureHierarchyPgTable, structurntypelinkTable, defaultStructureTypeIdHierarchylink);
						break;
					}
				case DatabaseServerType.PostgreSql:
					{
						query = String.Format(_pgQueryUpdateStructureTypesInNomenclature, nomenclatureHierarchyPgTable, structurntypelinkTable, defaultStructureTypeIdHierarchylink);
						break;
					}
				case DatabaseServerType.Oracle:
					{
						query = String.Format(_oracleQueryUpdateStructureTypesInNomenclature, nomenclatureHierarchyPgTable, structurntypelinkTable, defaultStructureTypeIdHierarchylink);
						break;
					}
				default:
					// Any other server type stops the action, with the server type as the message.
					throw new NotSupportedException(DatabaseServer.ToString());
			}

			Database.ExecuteNonQuery(query);
		}

		public override bool Visible
		{
			get
			{
				return true;
			}
		}

		public override string Name
		{
			get
			{
				return Strings.Texts.UpdateStructureTypesInNomenclatureAction;
			}
		}

		public override string ActionComment
		{
			get
			{
				return Name;
			}
		}
	}
}

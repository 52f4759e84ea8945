/*
 * Refills the nomenclature files link table from the files links of documents and materials. Run
 * loads the nomenclature link group and deletes its rows. Then, for documents and for materials,
 * it selects each group row that has a linked object, joined to that group's files link, and
 * inserts the result into the nomenclature link table. If the nomenclature link group is missing,
 * nothing happens; if a source group or link is missing, only that copy is skipped.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using ServerResources = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие, которое копирует данные из справочника связанных файлов в владельца файла
	/// </summary>
	internal class AttachFilesFromLinkedReferencesToNomenclatureAction : SetupAction
	{
		#region Nested types.

		/// <summary>
		/// Fixed identifiers of the three files link groups that Run looks up.
		/// </summary>
		private static class Guids
		{
			public static readonly Guid NomenclatureFilesLink = new Guid("a1c68e96-a9e9-495d-9d90-9dc7be2bf639");
			public static readonly Guid DocumentsFilesLink = new Guid("9eda1479-c00d-4d28-bd8e-0d592c873303");
			public static readonly Guid MaterialsFilesLink = new Guid("f0093686-64e8-4308-8e26-55dfec8770ea");
		}

		#endregion

		public override string ActionComment => ServerResources.Strings.Texts.AttachFilesFromLinkedReferencesToNomenclatureAction;

		protected override void Run(DatabaseSession session)
		{
			var database = session.Database;
			var parameterGroupGateway = new ParameterGroupsGateway(database, DefaultSession);

			// Without the target link group there is nothing to clear or fill, so the action ends
			// before deleting anything.
			var linkToNomenclature = parameterGroupGateway.GetParameterGroup(Guids.NomenclatureFilesLink, true, true, true, true);
			if (linkToNomenclature == null)
			{
				return;
			}
			//файлы заполняются автоматически. Надо удалить ссылки на данные, что бы потом залить актуальные данные
			DeleteQueryBuilder.Create(linkToNomenclature, database).ExecuteNonQuery();

			var nomenclatureGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.Documents);
			var linkToDocuments = parameterGroupGateway.GetParameterGroup(Guids.DocumentsFilesLink, true, true, true, true);
			// Documents are copied first and materials second; both inserts go into the same
			// cleared table.
			AttachFiles(database, nomenclatureGroup, linkToDocuments, linkToNomenclature);

			var materialsGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.Materials);
			var linkToMaterials = parameterGroupGateway.GetParameterGroup(Guids.MaterialsFilesLink, true, true, true, true);
			AttachFiles(database, materialsGroup, linkToMaterials, linkToNomenclature);
		}

		private static void AttachFiles(DatabaseGateway database, ParameterGroup masterGroup, ParameterGroup fromLink, ParameterGroup toLink)
		{
			// Any missing group makes this copy a no-op rather than an error.
			if (masterGroup == null || fromLink == null || toLink == null)
			{
				return;
			}
			var selectQuery = CreateDataQuery(database, masterGroup, fromLink);
			var insertQuery = CreateInsertingDataQuery(selectQuery, fromLink, toLink);
			insertQuery.ExecuteNonQuery();
		}

		private static SelectQueryBuilder CreateDataQuery(DatabaseGateway database, ParameterGroup masterGroup, ParameterGroup fromLink)
		{
			var masterAlias = AliasBuilder.BuildForGroup(masterGroup);
			var linkAlias = AliasBuilder.BuildForGroup(fromLink);
			// On Oracle, Distinct is passed false; on other servers the select asks for DISTINCT.
			var autoDistinct = database.DatabaseServer == DatabaseServerType.Oracle;

			// The columns are the master row's linked object id followed by six columns of the
			// link row. The term keeps only master rows whose linked object id is above zero.
			var result = SelectQueryBuilder
				.Create(masterGroup, masterAlias, database)
				.Distinct(!autoDistinct)
				.AddField(masterAlias, SystemFields.LINKED_OBJECT_ID)
				.AddField(linkAlias, "ChildObjectId")
				.AddField(linkAlias, LinkSystemFields.MasterID)
				.AddField(linkAlias, "VERSION_START")
				.AddField(linkAlias, "VERSION_END")
				.AddField(linkAlias, "DELETED")
				.AddField(linkAlias, "ID")
				.WithTerm(masterAlias, SystemFields.LINKED_OBJECT_ID, Data.Search.OperationType.GreaterThan, 0);

			// Each master row pairs with every link row whose parent object id equals the master
			// row's id, so a master with two files yields two rows.
			result.AddJoin(fromLink, linkAlias)
				.On.AddTermEquals(masterAlias, SystemFields.ID, linkAlias, LinkSystemFields.ParentObjectId);

			return result;
		}

		private static InsertSelectQueryBuilder CreateInsertingDataQuery(SelectQueryBuilder dataQuery, ParameterGroup fromLink, ParameterGroup toLink)
		{
			var database = dataQuery.Database;
			// Seven insert fields are listed in the same order as the seven select columns. The
			// target table name is resolved through database naming from the target link's table
			// name.
			var query = InsertSelectQueryBuilder.Create(database.Naming.GetTableName(toLink.TableName), dataQuery, database);

			query.AddInsertField(dataQuery.Field(LinkSystemFields.ParentObjectId))
				.AddInsertField(dataQuery.Field("ChildObjectId"))
				.AddInsertField(dataQuery.Field(LinkSystemFields.MasterID))
				.AddInsertField(dataQuery.Field("VERSION_START"))
				.AddInsertField(dataQuery.Field("VERSION_END"))
				.AddInsertField(dataQuery.Field("DELETED"))
				.AddInsertField(dataQuery.Field("ID"));

			return query;
		}
	}
}

/*
 * Shared helper that copies link rows into a nomenclature link table with one INSERT ... SELECT.
 * ExecuteQuery builds a select over the source link and left-joins the bridge link whose child
 * object is the source row's parent. It then inserts the selected columns into the target link's
 * table. The parent object id written comes from the bridge link, so each copied row is attached
 * to the object that links to the source row's parent.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;


namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal static class CopyLinkedDataFromLinkedReferenceToNomenclature
	{
		public static void ExecuteQuery(ParameterGroup linkToReference, ParameterGroup fromReferenceLink, ParameterGroup toNomenclatureLink, DatabaseGateway database)
		{
			var selectQuery = CreateSelectDataQuery(fromReferenceLink, linkToReference, database);
			var insertQuery = CreateInsertingDataQuery(selectQuery, toNomenclatureLink);
			insertQuery.ExecuteNonQuery();
		}

		private static SelectQueryBuilder CreateSelectDataQuery(ParameterGroup fromReferenceLink, ParameterGroup linkToReference, DatabaseGateway database)
		{
			var parenLinkAlias = AliasBuilder.BuildForGroup(fromReferenceLink);
			var childLinkAlias = AliasBuilder.BuildForGroup(linkToReference);
			// On Oracle, Distinct is passed false; on other servers DISTINCT collapses duplicate
			// rows produced by the join.
			var autoDistinct = database.DatabaseServer == DatabaseServerType.Oracle;

			// Only the first column comes from the bridge; the other six are copied from the
			// source row unchanged, including its ID.
			var selectQuery = SelectQueryBuilder.Create(fromReferenceLink, parenLinkAlias, database)
				.Distinct(!autoDistinct)
				.AddField(childLinkAlias, LinkSystemFields.ParentObjectId)
				.AddField(parenLinkAlias, "ChildObjectId")
				.AddField(parenLinkAlias, LinkSystemFields.MasterID)
				.AddField(parenLinkAlias, "VERSION_START")
				.AddField(parenLinkAlias, "VERSION_END")
				.AddField(parenLinkAlias, "DELETED")
				.AddField(parenLinkAlias, "ID");

			// The left outer join keeps source rows that have no bridge row; for those, the
			// bridge's parent object id is null.
			selectQuery.AddJoin(linkToReference, childLinkAlias, JoinType.LeftOuter)
				.On.AddTermEquals(childLinkAlias, "ChildObjectId", parenLinkAlias, LinkSystemFields.ParentObjectId);

			return selectQuery;
		}

		private static InsertSelectQueryBuilder CreateInsertingDataQuery(SelectQueryBuilder selectQuery, ParameterGroup toLink)
		{
			var database = selectQuery.Database;
			var insertQueryBuilder = InsertSelectQueryBuilder.Create(database.Naming.GetTableName(toLink.TableName), selectQuery, database);

			// Insert fields follow the select's column order, so the bridge's parent id lands in
			// the target's parent object id column.
			insertQueryBuilder.AddInsertField(selectQuery.Field(LinkSystemFields.ParentObjectId))
				.AddInsertField(selectQuery.Field("ChildObjectId"))
				.AddInsertField(selectQuery.Field(LinkSystemFields.MasterID))
				.AddInsertField(selectQuery.Field("VERSION_START"))
				.AddInsertField(selectQuery.Field("VERSION_END"))
				.AddInsertField(selectQuery.Field("DELETED"))
				.AddInsertField(selectQuery.Field("ID"));

			return insertQueryBuilder;
		}
	}
}

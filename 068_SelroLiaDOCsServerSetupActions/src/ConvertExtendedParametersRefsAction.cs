/*
 * Moves extended-parameter reference data from the ExtendedParameterRefs and
 * ExtendedParametersAliases tables into ExtendedParameterRefLinks, then drops the two source
 * tables. Run does nothing unless all three tables exist. Otherwise it empties the target and
 * copies rows with two INSERT ... SELECT statements. Each statement is built from
 * ExtendedParameters joined to one source table, to parameter groups and, when that source has a
 * ClassID column, to classes. Afterwards the sources are removed. On SQL Server without sequence
 * support, identity insert is switched on around the copy so that source primary keys are kept.
 */
using System;
using System.Data;
using SystemColumns = SelroLia.DOCs.DatabaseObjects.Fields.Classes;
using SystemTables = SelroLia.DOCs.DatabaseObjects.SystemTables;
using ParameterGroupColumns = SelroLia.DOCs.DatabaseObjects.Fields.ParameterGroups;
using ExtendedParametersColumns = SelroLia.DOCs.Data.ExtendedParameters.Fields.ExtendedParameterRefLinks;
using ExtendedParametersTables = SelroLia.DOCs.Data.ExtendedParameters.Tables;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Identity;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertExtendedParametersRefsAction : SetupAction
	{
		/// <summary>
		/// Source tables, named by string; both are dropped once their rows have been copied.
		/// </summary>
		private const string _tableExtendedParameterRefs = "ExtendedParameterRefs";
		private const string _tableExtendedParametersAliases = "ExtendedParametersAliases";

		/// <summary>
		/// Table aliases used in the generated SQL; every join and field reference must use the
		/// same alias string.
		/// </summary>
		private const string _aliasExtPars = "extPars";
		private const string _aliasExtRefs = "extRefs";
		private const string _aliasExtAliases = "extAliases";
		private const string _aliasParGroups = "parGroups";
		private const string _aliasClassesTbl = "classesTbl";

		/// <summary>
		/// Column names in the source tables. ClassID is optional and is checked per table before
		/// use.
		/// </summary>
		private const string _fieldParameterID = "ParameterID";
		private const string _fieldGroupID = "GroupID";
		private const string _fieldClassID = "ClassID";

		protected override void Run(DatabaseSession session)
		{
			if (!CanConvert(session.Database))
				return;

			// The target is emptied first, so after the copy its contents come only from the two
			// source tables.
			ClearExtendedParameterRefLinks(session.Database);

			try
			{
				// Both inserts write explicit primary keys taken from the source rows, so identity
				// insert stays on for both. The finally block turns it off even if an insert
				// throws.
				SetParamRefLinksInsertIdentity(session.Database, true);
				BuildInsertParameterRefsQuery(session.Database).ExecuteNonQuery();
				// Alias rows are appended after the ref rows, into the same target table.
				BuildInsertParameterAliasesQuery(session.Database).ExecuteNonQuery();
			}
			finally
			{
				SetParamRefLinksInsertIdentity(session.Database, false);
			}

			// The sources are dropped only after both inserts have returned, because an exception
			// above leaves Run before this point.
			new DropTableQueryBuilder(
				session.Database.GetTableName(_tableExtendedParametersAliases),
				session.Database,
				false,
				false).ExecuteNonQuery();

			new DropTableQueryBuilder(
				session.Database.GetTableName(_tableExtendedParameterRefs),
				session.Database,
				false,
				false).ExecuteNonQuery();
		}

		/// <summary>
		/// All three tables are required. Once a run has dropped the two source tables, later runs
		/// return false here and skip the conversion.
		/// </summary>
		private static bool CanConvert(DatabaseGateway database)
		{
			return
				TableExistCache.Instance.CheckTableExists(database, ExtendedParametersTables.ExtendedParameterRefLinks) &&
				TableExistCache.Instance.CheckTableExists(database, _tableExtendedParameterRefs) &&
				TableExistCache.Instance.CheckTableExists(database, _tableExtendedParametersAliases);
		}

		private static void ClearExtendedParameterRefLinks(DatabaseGateway database)
		{
			DeleteQueryBuilder
				.Create(ExtendedParametersTables.ExtendedParameterRefLinks, database)
				.ExecuteNonQuery();
		}

		/// <summary>
		/// Wraps the refs select into INSERT INTO ExtendedParameterRefLinks, listing every link
		/// column as the target.
		/// </summary>
		private static InsertSelectQueryBuilder BuildInsertParameterRefsQuery(DatabaseGateway database)
		{
			SelectQueryBuilder selectQuery = BuildSelectParameterRefsQuery(database);
			var insertSelectQuery = InsertSelectQueryBuilder.Create(database.Naming.GetTableName(ExtendedParametersTables.ExtendedParameterRefLinks), selectQuery, database);

			AddInsertFields(insertSelectQuery);

			return insertSelectQuery;
		}

		private static InsertSelectQueryBuilder BuildInsertParameterAliasesQuery(DatabaseGateway database)
		{
			SelectQueryBuilder selectQuery = BuildSelectParameterAliasesQuery(database);
			var insertSelectQuery = InsertSelectQueryBuilder.Create(database.Naming.GetTableName(ExtendedParametersTables.ExtendedParameterRefLinks), selectQuery, database);

			AddInsertFields(insertSelectQuery);

			return insertSelectQuery;
		}

		/// <summary>
		/// The selected columns, in order, are: ref PK, ref Guid, parameter Guid, group Guid, class
		/// Guid, then an empty Alias and an empty Comment.
		/// </summary>
		private static SelectQueryBuilder BuildSelectParameterRefsQuery(DatabaseGateway database)
		{
			// Whether the refs table has a ClassID column decides both the class column expression
			// and whether Classes is joined.
			var hasClassInRefTable = TableColumnsExistCache.Instance.CheckColumnExists(database, _tableExtendedParameterRefs, _fieldClassID);

			var selectQuery = SelectQueryBuilder
				.Create(database.Naming.GetTableName(ExtendedParametersTables.ExtendedParameters, _aliasExtPars), database);

			selectQuery.SelectAlias = database.Naming.GetTableName(_aliasExtPars, true);
			//Нельзя вызвать SetParameters, потом будет неправильно сгенерированный SQL
			selectQuery.DisabledToAddParameters = true;

			selectQuery
				.AddField(selectQuery.Field(_aliasExtRefs, ExtendedParametersColumns.PK))
				.AddField(selectQuery.Field(_aliasExtRefs, ExtendedParametersColumns.Guid))
				.AddField(selectQuery.Field(_aliasExtPars, ExtendedParametersColumns.Guid))
				.AddField(selectQuery.Field(_aliasParGroups, ExtendedParametersColumns.Guid))
				.AddFieldIf(hasClassInRefTable, database.SystemFunctions.IsNull(selectQuery.Field(_aliasClassesTbl, ExtendedParametersColumns.Guid), (string)selectQuery.Escape(Guid.Empty, false)))
				.AddValueFieldIf(!hasClassInRefTable, selectQuery.EscapeGuid(Guid.Empty), selectQuery.Field(ExtendedParametersColumns.Guid), true)
				.AddValueField(selectQuery.EscapeString(string.Empty), selectQuery.Field(ExtendedParametersColumns.Alias), false)
				.AddValueField(selectQuery.EscapeString(string.Empty), selectQuery.Field(ExtendedParametersColumns.Comment), false);

			// хотим видеть в запросе SelroLia.DOCs.ExtendedParameterRefLinks, а не SelroLia.DOCs.SelroLia.DOCs.ExtendedParameterRefLinks
			string extendedLinksJoinAlias = selectQuery.Table(_aliasExtRefs, true);
			// A left outer join keeps ExtendedParameters rows that have no ref row; those rows
			// carry nulls in the ref columns.
			selectQuery.AddJoin(selectQuery.Table(_tableExtendedParameterRefs), extendedLinksJoinAlias, JoinType.LeftOuter)
				.On.AddTerm(selectQuery.Field(extendedLinksJoinAlias, _fieldParameterID), "=", selectQuery.Field(_aliasExtPars, ExtendedParametersColumns.PK));

			string groupsJoinAlias = selectQuery.Table(_aliasParGroups, true);
			// The group Guid comes from ParameterGroups matched on the ref row's GroupID; a
			// GroupID with no match gives null.
			selectQuery.AddJoin(selectQuery.Table(SystemTables.ParameterGroups), groupsJoinAlias, JoinType.LeftOuter)
					.On.AddTerm(selectQuery.Field(groupsJoinAlias, ParameterGroupColumns.PK), "=", selectQuery.Field(_aliasExtRefs, _fieldGroupID));

			if (hasClassInRefTable)
			{
				string classesJoinAlias = selectQuery.Table(_aliasClassesTbl, true);
				// This is an inner join, so when ClassID exists, only rows whose ClassID matches a
				// Classes row are selected.
				selectQuery.AddJoin(selectQuery.Table(SystemTables.Classes), classesJoinAlias, JoinType.Inner)
				  .On.AddTerm(selectQuery.Field(classesJoinAlias, SystemColumns.PK), "=", selectQuery.Field(_aliasExtRefs, _fieldClassID));
			}

			return selectQuery;
		}

		/// <summary>
		/// Same shape as the refs query, but taken from the aliases table, which also supplies
		/// Alias; Comment is written as an empty string.
		/// </summary>
		private static SelectQueryBuilder BuildSelectParameterAliasesQuery(DatabaseGateway database)
		{
			// This checks the aliases table for ClassID on its own, so the class column of this
			// query can take a different form from the one in the refs query.
			var hasClassInRefTable = TableColumnsExistCache.Instance.CheckColumnExists(database, _tableExtendedParametersAliases, _fieldClassID);

			var selectQuery = SelectQueryBuilder
				.Create(database.Naming.GetTableName(ExtendedParametersTables.ExtendedParameters, _aliasExtPars), database);

			selectQuery.SelectAlias = database.Naming.GetTableName(_aliasExtPars, true);
			//Нельзя вызвать SetParameters, потом будет неправильно сгенерированный SQL
			selectQuery.DisabledToAddParameters = true;

			selectQuery
				.AddField(selectQuery.Field(_aliasExtAliases, ExtendedParametersColumns.PK))
				.AddField(selectQuery.Field(_aliasExtAliases, ExtendedParametersColumns.Guid))
				.AddField(selectQuery.Field(_aliasExtPars, ExtendedParametersColumns.Guid))
				.AddField(selectQuery.Field(_aliasParGroups, ExtendedParametersColumns.Guid))
				.AddFieldIf(hasClassInRefTable, database.SystemFunctions.IsNull(selectQuery.Field(_aliasClassesTbl, ExtendedParametersColumns.Guid), (string)selectQuery.Escape(Guid.Empty, false)))
				.AddValueFieldIf(!hasClassInRefTable, selectQuery.Escape(Guid.Empty, false), selectQuery.Field(ExtendedParametersColumns.Guid), true)
				.AddField(selectQuery.Field(_aliasExtAliases, ExtendedParametersColumns.Alias))
				.AddValueField(selectQuery.EscapeString(string.Empty), selectQuery.Field(ExtendedParametersColumns.Comment), false);

			// хотим видеть в запросе SelroLia.DOCs.ExtendedParameterRefLinks, а не SelroLia.DOCs.SelroLia.DOCs.ExtendedParameterRefLinks
			string extendedAliasesJoinAlias = selectQuery.Table(_aliasExtAliases, true);
			selectQuery.AddJoin(selectQuery.Table(_tableExtendedParametersAliases), extendedAliasesJoinAlias, JoinType.LeftOuter)
				.On.AddTerm(selectQuery.Field(extendedAliasesJoinAlias, _fieldParameterID), "=", selectQuery.Field(_aliasExtPars, ExtendedParametersColumns.PK));

			string groupsJoinAlias = selectQuery.Table(_aliasParGroups, true);
			selectQuery.AddJoin(selectQuery.Table(SystemTables.ParameterGroups), groupsJoinAlias, JoinType.LeftOuter)
					.On.AddTerm(selectQuery.Field(groupsJoinAlias, ParameterGroupColumns.PK), "=", selectQuery.Field(_aliasExtAliases, _fieldGroupID));

			if (hasClassInRefTable)
			{
				string classesJoinAlias = selectQuery.Table(_aliasClassesTbl, true);
				selectQuery.AddJoin(selectQuery.Table(SystemTables.Classes), classesJoinAlias, JoinType.Inner)
				  .On.AddTerm(selectQuery.Field(classesJoinAlias, SystemColumns.PK), "=", selectQuery.Field(_aliasExtAliases, _fieldClassID));
			}

			return selectQuery;
		}

		/// <summary>
		/// Adds every ExtendedParameterRefLinks column in the order AllValues returns them. INSERT
		/// ... SELECT pairs values by position, so both select lists must keep that same order and
		/// count.
		/// </summary>
		private static void AddInsertFields(InsertSelectQueryBuilder insertSelectQuery)
		{
			foreach (ExtendedParametersColumns enumItem in Common.Extensions.AdvancedEnumsExtensions.EnumHelper<ExtendedParametersColumns>.AllValues)
				insertSelectQuery.AddInsertField(insertSelectQuery.Field(enumItem));
		}

		/// <summary>
		/// Only SQL Server without sequence support needs this; every other server returns at once.
		/// Turning it off also resets the identity of the PK column after the explicit-key inserts.
		/// </summary>
		private static void SetParamRefLinksInsertIdentity(DatabaseGateway database, bool IsInsertOn)
		{
			if (database.DatabaseServer != DatabaseServerType.SqlServer || database.Features.IsSupported_Sequences)
				return;

			SequencesBuilder.SetSqlServerIdentityInsert(database, ExtendedParametersTables.ExtendedParameterRefLinks.EnumToString(), IsInsertOn);
			if (!IsInsertOn)
				IdentityManager.ResetIdentity(database, ExtendedParametersTables.ExtendedParameterRefLinks.EnumToString(), ExtendedParametersColumns.PK.EnumToString());
		}

		/// <summary>
		/// Returns false, so the action is marked as not visible.
		/// </summary>
		public override bool Visible
		{
			get
			{
				return false;
			}
		}

		public override string ActionComment
		{
			get
			{
				return Strings.Texts.ConvertExtendedParametersRefsAction;
			}
		}
	}
}

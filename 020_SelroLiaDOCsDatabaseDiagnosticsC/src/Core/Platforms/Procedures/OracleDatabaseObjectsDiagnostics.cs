/*
 * Builds, for Oracle Database, the query that lists parameter groups and whether each group's
 * table exists. Parameter group rows aliased PG are left-joined to the catalogue named by
 * InformationSchemaTablesView, aliased IST. The join matches on the table name and on an owner
 * equal to the connection user. A computed "exists" column is set when the joined table name is
 * not null.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Select.Fields;
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;
	using SelroLia.DOCs.DatabaseObjects;
	using static SelroLia.DOCs.DatabaseObjects.Fields;

	/// <inheritdoc />
	/// <summary>Подчиненная процедура диагностики обнаружения таблиц, которых не хватает в базе данных по записям в системной таблице параметров, реализованной Oracle Database.</summary>
	internal sealed class OracleDatabaseObjectsDiagnostics : DatabaseObjectsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения таблиц, которых не хватает в базе данных по записям в системной таблице параметров, реализованной Oracle Database.</summary>
		internal static OracleDatabaseObjectsDiagnostics Create() => new OracleDatabaseObjectsDiagnostics();

		#endregion

		#region Open methods

		/// <inheritdoc />
		protected override SelectQueryBuilder GetParameterGroupsWithTablesQuery(DatabaseDiagnosticsContext context)
		{
			var naming = context.DatabaseInfo.Database.Naming;
			string equalsOperator = OperationTypeExtensions.GetOperation(OperationType.Equal);
			string nullString = context.DatabaseInfo.Database.ValuesManager.NullValueString;

			// The qualified IST.table_name reference is shared by the case term and the join
			// condition, so both refer to the same column.
			string caseFieldName = naming.GetFieldName("IST", "table_name");

			var query = SelectQueryBuilder.Create(SystemTables.ParameterGroups, "PG", context.DatabaseInfo.Database)
				.AddField("PG", ParameterGroups.PK)
				.AddField("PG", ParameterGroups.Guid)
				.AddField("PG", ParameterGroups.TableName)
				.AddField("PG", ParameterGroups.Caption)
				.AddField("PG", ParameterGroups.MasterGroupID)
				.AddField("PG", ParameterGroups.Type)
				.AddField("IST", "table_name", string.Join("_", "IST", "table_name"));

			// The case field is built on the query first, gets its term next, and is only then
			// attached with AddCaseField.
			var @case = CaseFieldBuilder.BuildBoolCaseTemplate(query, "exists", BoolCaseFieldUsedType.Int, "termCase_");
			@case.Terms.AddTerm(caseFieldName, OperationTypeExtensions.GetOperation(OperationType.IsNot), nullString);
			query.AddCaseField(@case);

			// A left outer join keeps groups whose table is missing. Such rows get a null
			// IST.table_name, which the "exists" term detects.
			var block = query.AddJoin(InformationSchemaTablesView, "IST", JoinType.LeftOuter, isTemporary: true).On
				.AddBlock();
			// The group's table name is upper-cased before the comparison, so a stored name "docs"
			// matches a catalogue entry "DOCS".
			block.AddTermEquals(context.DatabaseInfo.Database.SystemFunctions.Upper(naming.GetFieldName("PG", ParameterGroups.TableName)), caseFieldName);
			// Only tables owned by the connection's user join, and the user name is escaped as a
			// literal value.
			block.AddTermEquals(naming.GetFieldName("IST"), naming.GetFieldName("owner"), context.DatabaseInfo.User, escapeValue: true);

			return query;
		}

		/// <inheritdoc />
		protected override string InformationSchemaTablesView { get; } = "\"ALL_TABLES\"";

		#endregion
	}
}

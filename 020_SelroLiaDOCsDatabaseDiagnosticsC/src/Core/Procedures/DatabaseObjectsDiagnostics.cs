/*
 * Checks the parameter groups in the ParameterGroups system table against the database. Each group
 * needs a base table, and each of its parameters needs a column in that table. Missing ones are
 * reported through the context's informer, logger and error writers, and NoErrors is cleared.
 * Create picks a platform subclass, which supplies the information-schema view used by the query.
 * Run checks that both system tables exist, loads the initial structure into the context, and then
 * walks the query rows. Each row is paired by GUID with the initial structure's group item, so
 * reports can say whether the object is also absent there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	internal abstract class DatabaseObjectsDiagnostics : DatabaseDiagnostics
	{
		/// <summary>
		/// Name of the information-schema view joined under the alias IST. The base value is an
		/// empty string, and derived types can override it.
		/// </summary>
		protected virtual string InformationSchemaTablesView { get; } = String.Empty;

		protected internal DatabaseObjectsDiagnostics() : base(DatabaseDiagnosticsTypes.DatabaseObjectsDiagnostics)
		{
		}

		/// <summary>
		/// Maps the server type to its platform subclass, so callers get a ready diagnostics object
		/// without naming the platform.
		/// </summary>
		internal static DatabaseObjectsDiagnostics Create(DatabaseServerType serverType)
		{
			switch (serverType)
			{
				case DatabaseServerType.SqlServer:
					return SqlServerDatabaseObjectsDiagnostics.Create();

				case DatabaseServerType.Oracle:
					return OracleDatabaseObjectsDiagnostics.Create();

				case DatabaseServerType.PostgreSql:
					return PostgreSqlDatabaseObjectsDiagnostics.Create();

				default:
					// Any other server type throws, and the message names the method, the variable
					// and its value.
					throw new PlatformNotSupportedException(String.Format("method: \"{0}\"; variable: \"{1}\"; value: \"{2}\"", nameof(Create), nameof(serverType), serverType));
			}
		}

		protected virtual SelectQueryBuilder GetParameterGroupsWithTablesQuery(DatabaseDiagnosticsContext context)
		{
			DatabaseNaming naming = context.DatabaseInfo.Database.Naming;
			String operation = OperationTypeExtensions.GetOperation(OperationType.IsNot);
			String nullValueString = context.DatabaseInfo.Database.ValuesManager.NullValueString;
			// The qualified IST.table_name is built once and used both by the case term and by the
			// join condition.
			String fullTableName = naming.GetFieldName("IST", "table_name");

			// Selects the group's key, GUID, table name, master group, type and link type. The
			// joined table_name is aliased IST_table_name, which stays empty for groups with no
			// matching table.
			SelectQueryBuilder result = SelectQueryBuilder
				.Create(SystemTables.ParameterGroups, "PG", context.DatabaseInfo.Database)
				.AddField("PG", ParameterGroups.PK)
				.AddField("PG", ParameterGroups.Guid)
				.AddField("PG", ParameterGroups.TableName)
				.AddField("PG", ParameterGroups.MasterGroupID)
				.AddField("PG", ParameterGroups.Type)
				.AddField("PG", ParameterGroups.LinkType)
				.AddField("IST", "table_name", String.Join("_", "IST", "table_name"));

			// The computed "exists" flag is true when the joined table_name IS NOT NULL, so it is
			// false when no base table matched the group name.
			BoolCaseField tableExistsCaseField = CaseFieldBuilder
				.BuildBoolCaseTemplate(result, "exists", BoolCaseFieldUsedType.Boolean, "termCase_");

			tableExistsCaseField.Terms.AddTerm(fullTableName, operation, nullValueString);
			result.AddCaseField(tableExistsCaseField);

			// A left outer join keeps every group row, with no table name when no table matches (a
			// full join also gave the tables of no group, whose group GUID Run cannot read); the
			// ON clause matches the group name to table_name and keeps only rows whose table_type
			// is 'BASE TABLE', so a view with the group's name leaves the group without a table.
			TermBlock joinOnTermBlock = result.AddJoin(InformationSchemaTablesView, "IST", JoinType.LeftOuter, true).On.AddBlock(LogicalOperatorType.And);
			joinOnTermBlock.AddTermEquals(naming.GetFieldName("PG", ParameterGroups.TableName), fullTableName);
			joinOnTermBlock.AddTermEquals(naming.GetFieldName("IST", "table_type"), "'BASE TABLE'");

			return result;
		}

		private static void InformAboutUnboundInitialParameterGroups(DatabaseDiagnosticsContext context)
		{
			// When ParameterGroups is missing, the helper reports it and sets the flag, and the
			// method returns before loading anything.
			DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.ParameterGroups, out Boolean noParameterGroups);

			if (noParameterGroups)
				return;

			IInformer informer = context.Informer;
			ILogger logger = context.Logger;

			// The XML must be loaded into the context before its Root is read.
			context.LoadUnboundInitialParameterGroups();
			XElement root = context.UnboundInitialParameterGroups.Root;

			// Each Item element yields one gray two-line message, which is also written to the
			// log.
			root.Elements("Item").ForEach(x =>
			{
				String detail = String.Format(
					Resources.ErrorUnboundInitialParameterGroupDetails,
					x.Attribute(ParameterGroups.Guid).Value.ToUpper(),
					x.Attribute(ParameterGroups.TableName).Value,
					x.Attribute(ParameterGroups.MasterGroupID).Value,
					Environment.NewLine);

				informer.WriteLine(Resources.ErrorInitialDatabaseObjectsDiagnosticsUnboundGroup, Color.Gray)
					.WriteLine(detail, Color.Gray);

				logger.LogInformation(Resources.ErrorInitialDatabaseObjectsDiagnosticsUnboundGroup);
				logger.LogInformation(detail);
			});
		}

		private static void InformAboutUnboundInitialParameters(DatabaseDiagnosticsContext context)
		{
			DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.Parameters, out Boolean noParameters);

			if (noParameters)
				return;

			IInformer informer = context.Informer;
			ILogger logger = context.Logger;

			context.LoadUnboundInitialParameters();
			XElement root = context.UnboundInitialParameters.Root;

			root.Elements("Item").ForEach(x =>
			{
				// An item carries its group's attributes under either the "PG_" or the "NO_PG_"
				// prefix. If any attribute name starts with "PG_", the details are read from the
				// "PG_" attributes. Otherwise the same fields are read under "NO_PG_".
				String prefix = x.Attributes().Any(y => y.Name.LocalName.StartsWith("PG_")) ? "PG_" : "NO_PG_";

				String detail = String.Format(
					Resources.ErrorUnboundInitialParameterDetails,
					x.Attribute(Parameters.Guid).Value.ToUpper(),
					x.Attribute(Parameters.FieldName).Value,
					x.Attribute(Parameters.Type).Value,
					x.Attribute(prefix + ParameterGroups.Guid.EnumToString()).Value,
					x.Attribute(prefix + ParameterGroups.TableName.EnumToString()).Value,
					x.Attribute(prefix + ParameterGroups.MasterGroupID.EnumToString()).Value,
					Environment.NewLine);

				informer.WriteLine(Resources.ErrorInitialDatabaseObjectsDiagnosticsUnboundParameter, Color.Gray)
					.WriteLine(detail, Color.Gray);

				logger.LogInformation(Resources.ErrorInitialDatabaseObjectsDiagnosticsUnboundParameter);
				logger.LogInformation(detail);
			});
		}

		internal override void Run(DatabaseDiagnosticsContext context)
		{
			// Both system tables are checked, groups first. Either one missing ends the run after
			// its own report.
			DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.ParameterGroups, out Boolean noParameterGroups);

			if (noParameterGroups)
				return;

			DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.Parameters, out Boolean noParameters);

			if (noParameters)
				return;

			IInformer informer = context.Informer;
			ILogger logger = context.Logger;

			// Loads the initial structure that the GroupJoin below reads. It must come before the
			// query results are paired.
			context.LoadInitialParameterGroupsStructure();

			// This is a left join from query rows to the initial structure's group items that
			// carry "PG_" attributes, keyed by parsed GUID. Guid.Parse throws FormatException on a
			// malformed value. A row with no matching item gets a null Element. A row whose GUID
			// matches two items is processed twice.
			GetParameterGroupsWithTablesQuery(context).GetSelectQueryResultData(false)
				.GroupJoin(
					context.InitialParameterGroupsStructure.Root.Element(SystemTables.ParameterGroups.EnumToString()).Elements("Item")
						.Where(x => x.Attributes().Any(y => y.Name.LocalName.StartsWith("PG_"))),
					a => Guid.Parse(a.GetValue(ParameterGroups.Guid).ToString()),
					b => Guid.Parse(b.Attribute("PG_" + ParameterGroups.Guid.EnumToString(), true).Value),
					(a, rt) => new { a, rt })
				.SelectMany(a => a.rt.DefaultIfEmpty(), (a, r) => new { Record = a.a, Element = r })
				.ForEach(x =>
				{
					String tableName = (String)x.Record.GetValue(ParameterGroups.TableName);
					// Sets the table name on the informer before this row's messages are written.
					informer.ObjectNameForRunningNote = tableName;

					Int32 groupId = x.Record.GetInt32(ParameterGroups.PK);

					// Groups with both Type and LinkType equal to 5 are reported as not needing a
					// table and skipped. Neither the table check nor the column check runs for
					// them.
					if (x.Record.GetInt32(ParameterGroups.Type) == 5 && x.Record.GetInt32(ParameterGroups.LinkType) == 5)
					{
						// The first name comes from the initial item when one matched, otherwise
						// from the current row. The second is always the current row's name.
						String detail = String.Format(Resources.InfoSkipNoTableRequired, x.Element != null ? x.Element.Attribute(ParameterGroups.TableName).Value : tableName, tableName, Environment.NewLine);

						informer.WriteLine(detail, Color.Gray);
						logger.LogInformation(detail);

						return;
					}

					// This is the case column from the query. False means the left join found no
					// base table named like the group.
					if (!x.Record.GetBoolean("exists"))
					{
						context.NoErrors = false;
						context.WriteError(Resources.ErrorDatabaseObjectsDiagnosticsNoTable);

						// The extra note appears only when the group also exists in the initial
						// structure.
						if (x.Element != null)
						{
							informer.WriteLine(Resources.ErrorDatabaseObjectsDiagnosticsNoInitialGroup, Color.Yellow);
							logger.LogInformation(Resources.ErrorDatabaseObjectsDiagnosticsNoInitialGroup);
						}

						context.WriteInfo(
							Resources.ErrorDatabaseObjectsDiagnosticsNoTableDetails,
							groupId,
							x.Record.GetValue(ParameterGroups.Guid).ToString().ToUpper(),
							tableName,
							x.Record.GetValue(ParameterGroups.MasterGroupID),
							Environment.NewLine);

						return;
					}

					// Column names are lowercased so that the comparison with parameter field
					// names ignores case.
					IEnumerable<String> tableColumns = context.GetTableInfo(tableName).Fields.Select(y => y.Name.ToLower());

					// This is an anti-join: parameters whose lowercased field name has no column
					// are kept. For example, with columns "id" and "amount", parameters Amount and
					// Total leave only Total, which is then reported.
					DatabaseDiagnosticsHelper.GetGroupParameters(context.DatabaseInfo.Database, groupId)
						.GroupJoin(tableColumns, a => a.FieldName.ToLower(), b => b, (a, rt) => new { a, rt })
						.SelectMany(a => a.rt.DefaultIfEmpty(), (a, r) => new { a.a, r })
						.Where(a => a.r == null)
						.Select(a => a.a)
						.ForEach(y =>
						{
							context.NoErrors = false;

							Boolean initialGroupExists = false;

							if (x.Element != null)
							{
								// Looks in the initial structure under Parameters, in the element
								// named by the initial group's table name. A parameter counts as
								// present if its field name matches ignoring case, or if its GUID
								// matches.
								initialGroupExists = context.InitialParameterGroupsStructure.Root
									.Element(SystemTables.Parameters.ToString())
									.Element(x.Element.Attribute(ParameterGroups.TableName.ToString()).Value)
									.Elements("Item")
									.Where(z => String.Equals(z.Attribute(Parameters.FieldName.ToString()).Value, y.FieldName, StringComparison.OrdinalIgnoreCase)
										|| Guid.Parse(z.Attribute(Parameters.Guid.ToString()).Value) == y.Key.Guid)
									.Any();
							}

							// The error is written before the optional yellow note, and the
							// details follow last. This matches the order used for a missing
							// table.
							context.WriteError(Resources.ErrorDatabaseObjectsDiagnosticsNoColumn);

							if (initialGroupExists)
							{
								informer.WriteLine(Resources.ErrorDatabaseObjectsDiagnosticsNoInitialParameter, Color.Yellow);
								logger.LogInformation(Resources.ErrorDatabaseObjectsDiagnosticsNoInitialParameter);
							}

							// The details give the parameter's id, GUID, field name, caption and
							// group id. They also give the group's table name and master group
							// from the query row.
							context.WriteInfo(
								Resources.ErrorDatabaseObjectsDiagnosticsNoColumnDetails,
								y.Key.Id,
								y.Key.Guid.ToString().ToUpper(),
								y.FieldName,
								y.Caption,
								y.GroupId,
								x.Record.GetValue(ParameterGroups.TableName),
								x.Record.GetValue(ParameterGroups.MasterGroupID),
								Environment.NewLine);
						});
				});
		}
	}
}

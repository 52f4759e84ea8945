/*
 * Finds rows in link tables, or in the shared cross-link table, whose master or slave ID has no
 * matching live record, and reports each such ID. Create picks a server-specific subclass, and Run
 * drives the check. Run loads existing tables, parameter groups and cross-links into the context,
 * then walks every link parameter group. For each group it checks that the master and slave groups
 * are present, builds a query with GetQuery, and writes one error per returned row. CleanUpContext
 * releases the per-object key cache kept in the context before base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

using Microsoft.Extensions.Logging;
using NavigatingValue = System.Int32;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
	using Common;
	using Common.Extensions;
	using DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
	using DatabaseDiagnosticsCommon.Helpers;
	using DatabaseDiagnosticsCommon.Other;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using Database;
	using Database.Select;
	using Resources = Properties.Resources;
	using DatabaseObjects;
	using static DatabaseObjects.Fields;

	internal abstract class ReferencesLinkedObjectsDiagnostics : DatabaseDiagnostics
	{
		/// <summary>
		/// Column and subquery aliases used in the generated SQL; _masterOrSlaveId is the output
		/// column that holds the dangling ID.
		/// </summary>
		private const string _masterId = "master_id";
		private const string _masterAlias = "master_table";
		private const string _slaveId = "slave_id";
		private const string _slaveAlias = "slave_table";
		private const string _linkAlias = "link_table";
		private const string _masterOrSlaveId = "master_or_slave_id";

		protected internal ReferencesLinkedObjectsDiagnostics()
			: base(DatabaseDiagnosticsTypes.ReferencesLinkedObjectsDiagnostics)
		{
		}

		/// <summary>
		/// Factory for the server-specific subclass; any server type other than SQL Server, Oracle
		/// or PostgreSQL throws PlatformNotSupportedException.
		/// </summary>
		internal static ReferencesLinkedObjectsDiagnostics Create(DatabaseServerType serverType)
		{
			switch (serverType)
			{
				case DatabaseServerType.SqlServer:
					return SqlServerReferencesLinkedObjectsDiagnostics.Create();
				case DatabaseServerType.Oracle:
					return OracleReferencesLinkedObjectsDiagnostics.Create();
				case DatabaseServerType.PostgreSql:
					return PostgreSqlReferencesLinkedObjectsDiagnostics.Create();
				default:
					throw new PlatformNotSupportedException(
						$"method: \"{nameof(Create)}\"; variable: \"{nameof(serverType)}\"; value: \"{serverType}\"");
			}
		}

		internal override void Run(DatabaseDiagnosticsContext context)
		{
			// Both system tables are required, and the check stops at the first missing one.
			DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.ParameterGroups, out var noTable);
			if (noTable)
			{
				return;
			}

			DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.CrossLinks, out noTable);
			if (noTable)
			{
				return;
			}

			var informer = context.Informer;
			var logger = context.Logger;

			// These loads must run before the GetParameterGroups, IsTableExist, ParameterGroups
			// and CrossLinks lookups below, which read the loaded data.
			context.LoadExistentTables();
			context.LoadParameterGroups();
			context.LoadCrossLinks();

			context
				.GetParameterGroups(ParameterGroupType.Link)
				.ForEach(x =>
				{
					// int.Parse throws if an attribute is missing or not numeric, which aborts the
					// whole run.
					var id = int.Parse(x.Attribute(ParameterGroups.PK).Value);
					var tableName = x.Attribute(ParameterGroups.TableName).Value;
					// Any-reference links keep their rows in the shared cross-link table, so a
					// missing table for the link group itself is not an error.
					bool isAnyReference = int.Parse(x.Attribute(ParameterGroups.LinkType).Value).Equals((int)LinkType.AnyReference);

					if (!context.IsTableExist(tableName) && !isAnyReference)
					{
						context.NoErrors = false;

						context.InformAboutSkippingBecauseOfNonexistentTable(id, tableName);

						return;
					}

					var message = string.Format(Resources.InfoTableDiagnosticsBegin, tableName);
					// Tracks whether the table header has been written. In errors-only mode the
					// header is held back until the first problem and is written at most once.
					bool isStartOutput = !context.Settings.OutputOnlyErrors;
					if (!context.Settings.OutputOnlyErrors)
					{
						informer.WriteLine(message, Color.Yellow);
					}
					logger.LogInformation(message);

					informer.ObjectNameForRunningNote = tableName;

					var masterGroupId = int.Parse(x.Attribute(ParameterGroups.MasterGroupID).Value);

					XElement masterGroup = null;
					if (context.ParameterGroups.TryGetValue(masterGroupId, out var masterGroupDocument))
					{
						masterGroup = masterGroupDocument.Root.Element("Info");
					}

					// A missing master group or master table makes the whole link group unusable,
					// so it is reported and skipped with its end message.
					if (masterGroup == null || !context.IsTableExist(masterGroupId))
					{
						context.NoErrors = false;

						if (!isStartOutput)
						{
							informer.WriteLine(message, Color.Yellow);
						}

						if (masterGroup == null)
						{
							context.InformAboutSkippingBecauseOfUnboundParameterGroup(masterGroupId, "    ");
						}
						else
						{
							context.InformAboutSkippingBecauseOfNonexistentTable(
								masterGroupId, masterGroup.Attribute(ParameterGroups.TableName).Value, "    ");
						}

						message = string.Format(Resources.InfoTableDiagnosticsEnd, tableName);
						informer.WriteLine(message, Color.Green);
						logger.LogInformation(message);

						return;
					}

					var isMasterHierarchyTable = int.Parse(masterGroup.Attribute(ParameterGroups.Type).Value)
						.Equals((int)ParameterGroupType.HierarchyTable);

					// Used below to add a warning when this top reference itself has a nonzero
					// MasterGroupID.
					var topReference = context.GetTopReference(masterGroupId);

					IEnumerable<NavigatingValue> slaveGroupIds;
					if (isAnyReference)
					{
						// Collects the distinct slave groups used by this link in the cross-link
						// table. For example, items with slave group IDs 5, 7 and 5 give 5 and 7.
						// ToList runs the query once.
						slaveGroupIds = context.CrossLinks.Root.Elements("Item")
							.Where(z => int.Parse(z.Attribute(CrossLinks.LinkID).Value).Equals(id))
							.Select(z => int.Parse(z.Attribute(CrossLinks.SlaveGroupID).Value))
							.GroupBy(z => z)
							.Select(z => z.Key).ToList();
					}
					else
					{
						// An ordinary link has exactly one slave group, taken from its own
						// parameter group.
						slaveGroupIds = new NavigatingValue[]
						{
							int.Parse(x.Attribute(ParameterGroups.SlaveGroupID).Value)
						};
					}

					slaveGroupIds.ForEach(slaveGroupId =>
					{
						XElement slaveGroup = null;
						if (context.ParameterGroups.TryGetValue(slaveGroupId, out var slaveGroupDocument))
						{
							slaveGroup = slaveGroupDocument.Root.Element("Info");
						}

						// Only this slave group is skipped; the other slave groups of the same
						// link are still checked.
						if (slaveGroup == null || !context.IsTableExist(slaveGroupId))
						{
							context.NoErrors = false;

							if (!isStartOutput)
							{
								informer.WriteLine(message, Color.Yellow);
								isStartOutput = true;
							}

							if (slaveGroup == null)
							{
								context.InformAboutSkippingBecauseOfUnboundParameterGroup(slaveGroupId, "    ");
							}
							else
							{
								context.InformAboutSkippingBecauseOfNonexistentTable(
									slaveGroupId, slaveGroup.Attribute(ParameterGroups.TableName).Value, "    ");
							}

							return;
						}

						// A null query means the group types did not fit. GetQuery has already
						// written why, so nothing more is reported here.
						var query = GetQuery(context, masterGroupId, id, slaveGroupId, isMasterHierarchyTable, isAnyReference);
						if (query == null)
						{
							return;
						}

						// Each returned row is one dangling ID. The column master_0_slave_1 is 0
						// when the master side is missing and 1 when the slave side is missing.
						DatabaseDiagnosticsHelper.GetSelectQueryResultData(query, false)
							.ForEach(@as =>
							{
								context.NoErrors = false;

								if ((int)@as["master_0_slave_1"] == 0)
								{
									if (!isStartOutput)
									{
										informer.WriteLine(message, Color.Yellow);
										isStartOutput = true;
									}

									context.WriteError(Resources.ErrorReferencesLinkedObjectsDiagnosticsNoObject);

									if (int.Parse(topReference.Attribute(ParameterGroups.MasterGroupID).Value) != 0)
									{
										informer.WriteLine(
											Resources.ErrorReferencesLinkedObjectsDiagnosticsInvalidTopReference, Color.Yellow);
										logger.LogInformation(
											Resources.ErrorReferencesLinkedObjectsDiagnosticsInvalidTopReference);
									}

									context.WriteInfo(
										Resources.ErrorReferencesLinkedObjectsDiagnosticsNoMasterDetails,
										@as[_masterOrSlaveId],
										masterGroup.Attribute(ParameterGroups.Caption).Value,
										masterGroup.Attribute(ParameterGroups.TableName).Value,
										topReference.Attribute(ParameterGroups.Caption).Value,
										topReference.Attribute(ParameterGroups.TableName).Value,
										tableName,
										Environment.NewLine);
								}
								else
								{
									if (!isStartOutput)
									{
										informer.WriteLine(message, Color.Yellow);
										isStartOutput = true;
									}

									context.WriteError(Resources.ErrorReferencesLinkedObjectsDiagnosticsNoObject);
									context.WriteInfo(
										Resources.ErrorReferencesLinkedObjectsDiagnosticsNoSlaveDetails,
										@as[_masterOrSlaveId],
										slaveGroup.Attribute(ParameterGroups.Caption).Value,
										slaveGroup.Attribute(ParameterGroups.TableName).Value,
										tableName,
										Environment.NewLine);
								}
							});
					});

					// The end message is shown unless errors-only mode hid the header, and it is
					// always logged.
					message = string.Format(Resources.InfoTableDiagnosticsEnd, tableName);
					if (!context.Settings.OutputOnlyErrors || isStartOutput)
					{
						informer.WriteLine(message, Color.Green);
					}
					logger.LogInformation(message);
				});
		}

		/// <summary>
		/// Builds a UNION of two left-join checks: link rows whose master ID matches no live master
		/// record, and link rows whose slave ID matches no live slave record.
		/// </summary>
		private static SelectQueryBuilder GetQuery(
			DatabaseDiagnosticsContext context,
			int masterGroupId,
			int linkGroupId,
			int slaveGroupId,
			bool isMasterHierarchyTable,
			bool isAnyReference)
		{
			var database = context.DatabaseInfo.Database;
			var naming = database.Naming;
			var nullValue = database.ValuesManager.NullValueString;

			var masterParameterGroup = database.GetParameterGroup(masterGroupId);
			var linkParameterGroup = database.GetParameterGroup(linkGroupId);
			var slaveParameterGroup = database.GetParameterGroup(slaveGroupId);

			var masterTableName = masterParameterGroup.TableName;
			var linkTableName = linkParameterGroup.TableName;
			var slaveTableName = slaveParameterGroup.TableName;

			var masterGroupType = masterParameterGroup.GroupType;
			var linkGroupType = linkParameterGroup.GroupType;
			var slaveGroupType = slaveParameterGroup.GroupType;

			// The master and slave groups must not be link groups and the link group must be one;
			// on a mismatch the reason is written and null is returned.
			if (masterGroupType == ParameterGroupType.Link)
			{
				context.WriteInfo(
					"Master \"{0}\" type is {1}",
					masterTableName,
					masterGroupType.EnumToString<ParameterGroupType>()
				);

				return null;
			}

			if (linkGroupType != ParameterGroupType.Link)
			{
				context.WriteInfo(
					"Link \"{0}\" type is {1}",
					linkTableName,
					linkGroupType.EnumToString<ParameterGroupType>()
				);

				return null;
			}

			if (slaveGroupType == ParameterGroupType.Link)
			{
				context.WriteInfo(
					"Slave \"{0}\" type is {1}",
					slaveTableName,
					slaveGroupType.EnumToString<ParameterGroupType>()
				);

				return null;
			}

			// Selects the IDs of live master records as master_id; this is the right-hand side of
			// the left join below.
			var masterQuery = SelectQueryBuilder.Create(naming.GetTableName(masterTableName), database)
				.AddField(masterTableName, SystemFields.Id, _masterId);
			// Only rows with IsDeleted = 0 and IsActualVersion = 1 count as existing, so links to
			// deleted records or to records outside that filter are reported as missing.
			masterQuery.Where.AddTermEquals(masterTableName, SystemFields.IsDeleted, 0);
			masterQuery.Where.AddTermEquals(masterTableName, SystemFields.IsActualVersion, 1);

			var slaveQuery = SelectQueryBuilder.Create(naming.GetTableName(slaveTableName), database)
				.AddField(slaveTableName, SystemFields.Id, _slaveId);
			slaveQuery.Where.AddTermEquals(slaveTableName, SystemFields.IsDeleted, 0);
			slaveQuery.Where.AddTermEquals(slaveTableName, SystemFields.IsActualVersion, 1);

			var linkQuery = SelectQueryBuilder.Create(database);
			if (isAnyReference)
			{
				// Cross-link rows are filtered to this link, master group and slave group. Their
				// ID columns are aliased to the link system field names so the code after the
				// if/else names them the same way as a plain link table.
				linkQuery.TableName = naming.GetTableName(SystemTables.CrossLinks);
				linkQuery.Where.AddTermEquals(linkQuery.TableName, CrossLinks.LinkID, linkGroupId);
				linkQuery.Where.AddTermEquals(linkQuery.TableName, CrossLinks.MasterGroupID, masterGroupId);
				linkQuery.Where.AddTermEquals(linkQuery.TableName, CrossLinks.SlaveGroupID, slaveGroupId);

				linkQuery
					.AddField(linkQuery.TableName, CrossLinks.MasterID,
						LinkSystemFields.MasterID.EnumToString())
					.AddField(linkQuery.TableName, CrossLinks.SlaveID,
						LinkSystemFields.SlaveID.EnumToString());
			}
			else
			{
				// A plain link table already has the MasterID and SlaveID columns.
				linkQuery.TableName = naming.GetTableName(linkTableName);
				linkQuery
					.AddFields(LinkSystemFields.MasterID, LinkSystemFields.SlaveID);
			}

			// Cloned before either side adds its own joined column, so the master branch and the
			// slave branch each select and join only their own side.
			var slaveLinkQuery = (SelectQueryBuilder) linkQuery.Clone();

			linkQuery
				.AddFields(_masterAlias, new[] { _masterId });
			slaveLinkQuery
				.AddFields(_slaveAlias, new[] { _slaveId });

			// Wraps the link query as link_table and outputs its MasterID as master_or_slave_id
			// with the constant 0, keeping distinct values only.
			var result = SelectQueryBuilder.Create(linkQuery, _linkAlias, database);
			result.AddField(_linkAlias, LinkSystemFields.MasterID, _masterOrSlaveId).AddValueField(0, "master_0_slave_1", true)
				.Distinct = true;
			linkQuery.AddJoinQuery(masterQuery, _masterAlias, JoinType.LeftOuter).On
				.AddTermEquals(_masterAlias, _masterId, linkQuery.TableName, LinkSystemFields.MasterID);
			// The IS NULL filter keeps only link rows with no matching live master. For example, a
			// link row with MasterID 10 where record 10 is deleted yields the row (10, 0).
			result.Where.AddTerm(_linkAlias, _masterId, OperationType.Is, nullValue);

			// Mirror of the master branch for the slave side, marked with the constant 1.
			var result2 = SelectQueryBuilder.Create(slaveLinkQuery, _linkAlias, database);
			result2.AddField(_linkAlias, LinkSystemFields.SlaveID, _masterOrSlaveId).AddValueField(1, "master_0_slave_1", true)
				.Distinct = true;
			slaveLinkQuery.AddJoinQuery(slaveQuery, _slaveAlias, JoinType.LeftOuter).On
				.AddTermEquals(_slaveAlias, _slaveId, slaveLinkQuery.TableName, LinkSystemFields.SlaveID);
			result2.Where.AddTerm(_linkAlias, _slaveId, OperationType.Is, nullValue);

			// Both branches are combined so one query returns every dangling ID for this master,
			// link and slave combination.
			result.AddUnion(true).AddSelectQuery(result2, true);

			return result;
		}

		/// <summary>
		/// The null-conditional call handles a cache that was never filled. The field is set to
		/// null so the cache can be freed before base cleanup runs.
		/// </summary>
		internal override void CleanUpContext(DatabaseDiagnosticsContext context)
		{
			context.ParameterGroupsObjectsKeys?.Clear();
			context.ParameterGroupsObjectsKeys = null;

			base.CleanUpContext(context);
		}
	}
}

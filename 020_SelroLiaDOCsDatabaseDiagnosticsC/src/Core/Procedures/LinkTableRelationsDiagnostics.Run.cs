/*
 * Checks link tables whose relation must be unique on one side and reports each violation it
 * finds. GetLinkTablesData reads the link parameter groups, keeps the one-to-one, one-to-many and
 * many-to-one groups and returns them as XML elements. Run parses those elements back into Id,
 * table name and link type. For each table that exists, Run turns the row count from
 * GetTableRowKeysDuplication, together with the link type, into error messages. Header and footer
 * lines go to the informer and to the log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	internal abstract partial class LinkTableRelationsDiagnostics
	{
		/// <summary>
		/// The link groups whose links must be unique on a side (one-to-one, one-to-many,
		/// many-to-one), each as an element with the group's Id, TableName and LinkType.
		/// </summary>
		private static IEnumerable<XElement> GetLinkTablesData(DatabaseGateway database)
		{
			// Only PK, TableName and LinkType are selected, and only for groups whose Type equals
			// ParameterGroupType.Link.
			var query = SelectQueryBuilder.Create(SystemTables.ParameterGroups, database)
				.AddFields(ParameterGroups.PK, ParameterGroups.TableName, ParameterGroups.LinkType);
			query.Where.AddTermEquals(SystemTables.ParameterGroups.EnumToString(), ParameterGroups.Type.EnumToString(), (int)ParameterGroupType.Link);

			// The link-type filter runs in memory on the fetched rows. ToList runs the query once
			// and keeps the result.
			return query.GetSelectQueryResultData()
				.Where(record => ((LinkType)record.GetInt32(ParameterGroups.LinkType)).OneOf(LinkType.OneToOne, LinkType.OneToMany, LinkType.ManyToOne))
				.Select(record => new XElement("Item",
					new XAttribute(ParameterGroups.PK.EnumToString(), record.GetInt32(ParameterGroups.PK)),
					new XAttribute(ParameterGroups.TableName.EnumToString(), record.GetValue(ParameterGroups.TableName)),
					new XAttribute(ParameterGroups.LinkType.EnumToString(), record.GetInt32(ParameterGroups.LinkType))))
				.ToList();
		}

		internal override void Run(DatabaseDiagnosticsContext context)
		{
			var informer = context.Informer;
			var logger = context.Logger;

			// Select is lazy, so the attributes are parsed as the loop walks the tables. A
			// non-numeric Id or LinkType attribute makes int.Parse throw.
			var linkTables = GetLinkTablesData(context.DatabaseInfo.Database).Select(element => new
			{
				Id = int.Parse(element.Attribute(ParameterGroups.PK).Value),
				TableName = element.Attribute(ParameterGroups.TableName).Value,
				LinkType = (LinkType)int.Parse(element.Attribute(ParameterGroups.LinkType).Value)
			});

			foreach (var linkTable in linkTables)
			{
				var tableName = linkTable.TableName;

				// A missing table counts as an error and is reported as skipped, without a header
				// or footer line.
				if (!context.IsTableExist(tableName))
				{
					context.NoErrors = false;
					DatabaseDiagnosticsInformingHelper.InformAboutSkippingBecauseOfNonexistentTable(context, linkTable.Id, tableName);
					continue;
				}

				var tableDiagnosticsBeginString = string.Format(Resources.InfoTableDiagnosticsBegin, tableName);
				// informed records whether the header has reached the informer. With
				// OutputOnlyErrors it starts false, and the header is held back until an error
				// turns up.
				var informed = !context.Settings.OutputOnlyErrors;

				if (!context.Settings.OutputOnlyErrors)
				{
					informer.WriteLine(tableDiagnosticsBeginString, Color.Yellow);
				}

				logger.LogInformation(tableDiagnosticsBeginString);

				var rowKeysDuplication = GetTableRowKeysDuplication(context, tableName, linkTable.LinkType);
				var rowKeysDuplicationCount = rowKeysDuplication.Count();

				if (rowKeysDuplicationCount > 0)
				{
					context.NoErrors = false;

					// In errors-only mode the header is printed late, just before the first error,
					// so the error still appears under its table's name.
					if (!informed)
					{
						informer.WriteLine(tableDiagnosticsBeginString, Color.Yellow);
						informed = true;
					}

					// Two rows can only come from the OneToOne union, meaning both the
					// Right and Left sides are violated.
					if (rowKeysDuplicationCount == 2)
					{
						DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorLinkTableRelationsDiagnosticsOneToOneMasterViolation);
						DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorLinkTableRelationsDiagnosticsOneToOneSlaveViolation);
					}
					else if (rowKeysDuplicationCount == 1)
					{
						// For OneToOne, the master_0_slave_1 column of the single row shows which
						// side is duplicated: 0 gives the master error and any other value gives
						// the slave error.
						if (linkTable.LinkType == LinkType.OneToOne)
						{
							var master0Slave1Value = rowKeysDuplication.First().GetInt32("master_0_slave_1");
							if (master0Slave1Value == 0)
							{
								DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorLinkTableRelationsDiagnosticsOneToOneMasterViolation);
							}
							else
							{
								DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorLinkTableRelationsDiagnosticsOneToOneSlaveViolation);
							}
						}
						else if (linkTable.LinkType == LinkType.OneToMany)
						{
							DatabaseDiagnosticsInformingHelper.WriteError(context, string.Format(Resources.ErrorLinkTableRelationsDiagnosticsOneToManyViolation));
						}
						else
						{
							// Only three link types pass GetLinkTablesData, so this branch handles
							// ManyToOne.
							DatabaseDiagnosticsInformingHelper.WriteError(context, string.Format(Resources.ErrorLinkTableRelationsDiagnosticsManyToOneViolation));
						}
					}
					else
					{
						// More than two rows is not an expected result, so it stops the whole run
						// and leaves later tables unchecked.
						throw new InvalidOperationException(Resources.UnknownError);
					}
				}

				tableDiagnosticsBeginString = string.Format(Resources.InfoTableDiagnosticsEnd, tableName);

				// The footer always pairs with the header. For example, with OutputOnlyErrors and
				// one OneToMany duplicate row, informed turns true at the error, so both the
				// header and the green footer print. With no duplicates, neither is printed and
				// only the log records them.
				if (!context.Settings.OutputOnlyErrors || informed)
				{
					informer.WriteLine(tableDiagnosticsBeginString, Color.Green);
				}

				logger.LogInformation(tableDiagnosticsBeginString);
			}
		}
	}
}

/*
 * Declares two nonclustered, non-unique indexes on the TechnologicalProcesses table by passing
 * column lists to IndexesEngine.CreateIndex. That call silently skips creation when the table or
 * any listed column is absent. Column names come from nameof on SystemFields members, so each name
 * is the member name itself.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Provider.SQLite;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public static partial class SystemObjectsActionsFactory
	{
		public static partial class Tables
		{
			public static class TechnologicalProcesses
			{
				#region private fields

				private const string _technologicalProcessesTable = "TechnologicalProcesses";

				private const string _logicalObjectGuidIndex = "LogicalObjectGuid";

				private const string _optA10Index = "OptA10";

				#endregion

				#region internal methods

				internal static void CreateLogicalObjectGuidIndex(SetupActionGroup actions)
				{
					// LogicalObjectGuid is the only key column and Card is an included column. The
					// index name is built from the partial name LogicalObjectGuid with the default
					// IX_ prefix.
					Tables.IndexesEngine.CreateIndex(actions, _technologicalProcessesTable,
						_logicalObjectGuidIndex, false, false,
						new List<string>
						{
							nameof(SystemFields.LogicalObjectGuid)
						},
						new List<string>
						{
							nameof(SystemFields.Card)
						});
				}

				internal static void CreateOptA10Index(SetupActionGroup actions)
				{
					// Key columns go in the order IsPrototype, Name, IsInherit, PartGuid, with
					// Card and Login included. If any of the six columns is missing, no index is
					// created.
					Tables.IndexesEngine.CreateIndex(actions, _technologicalProcessesTable, _optA10Index, false, false,
						new List<string>
						{
							nameof(SystemFields.IsPrototype),
							nameof(SystemFields.Name),
							nameof(SystemFields.IsInherit),
							nameof(SystemFields.PartGuid)
						},
						new List<string>
						{
							nameof(SystemFields.Card),
							nameof(SystemFields.Login)
						});
				}

				#endregion
			}
		}
	}
}

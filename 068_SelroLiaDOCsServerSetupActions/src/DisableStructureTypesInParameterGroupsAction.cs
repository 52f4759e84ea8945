/*
 * Finds hierarchical reference parameter groups that are flagged as supporting structure types but
 * whose table has no StructType system column. It then clears that flag for all of them in a
 * single update. Groups whose table does not exist are left unchanged.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Configuration;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Отключает поддержку классификаторов в группах параметров по умолчанию, в которых нет необходимых атрибутов.
    /// </summary>
    sealed class DisableStructureTypesInParameterGroupsAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
            var database = session.Database;
            var parameterGroupGateway = new ParameterGroupsGateway(database, DefaultSession);
            var parameterGroups = parameterGroupGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true);
            // Collects the GUIDs of the groups to switch off, so that one statement can target all
            // of them.
            var parameterGroupIdsToUpdate = new List<System.Guid>();

            foreach (var parameterGroup in parameterGroups)
            {
                // All four nested conditions must hold before a group is collected: it is
                // hierarchical, it currently supports structure types, its table exists, and the
                // StructType column is absent from that table.
                if (parameterGroup.HierarchyType != ParameterGroupHierarchyType.None)
                {
                    if (parameterGroup.SupportsStructureTypes)
                    {
                        // Both existence checks go through singleton cache objects rather than
                        // through schema queries written here.
                        if (TableExistCache.Instance.CheckTableExists(Database, parameterGroup.TableName))
                        {
                            if (!TableColumnsExistCache.Instance.CheckColumnExists(database, parameterGroup.TableName, SystemFields.StructType, true))
                            {
                                parameterGroupIdsToUpdate.Add(parameterGroup.Key.Guid);
                            }
                        }
                    }
                }
            }

            // All matching groups are switched off in one UPDATE filtered by their GUIDs; when none
            // match, no statement is sent.
            if (!parameterGroupIdsToUpdate.IsNullOrEmpty())
            {
                // Only the SupportsStructureTypes field is written, as the literal "0"; the other
                // settings of the matched groups are not touched.
                UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                    .SetFieldValue(ParameterGroups.SupportsStructureTypes, "0")
                    .WithOneOfTerm(ParameterGroups.Guid, parameterGroupIdsToUpdate, LogicalOperatorType.And)
                    .ExecuteNonQuery();
            }
        }

		/// <summary>
		/// The action is hidden, and its description comes from the resource strings.
		/// </summary>
		public override bool Visible => false;

		public override string ActionComment => Strings.Texts.DisableStructureTypesInParameterGroupsAction;
	}
}

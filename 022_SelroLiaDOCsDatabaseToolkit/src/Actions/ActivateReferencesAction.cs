/*
 * Re-activates parametric references. It selects the primary keys of parameter groups of reference
 * type, then switches each group's reference activity off and on again through the parameter
 * groups gateway. Subclasses narrow the selection by overriding BuildSelectGroupsQuery, which adds
 * WHERE terms to the query that Run builds.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// <para>Active parametric references (parameter group and its child items).</para>
    /// </summary>
    public class ActivateReferencesAction : SetupAction
    {
        public ActivateReferencesAction(string name = null)
            : base(name)
        {
        }

        protected override void Run(DatabaseSession session)
        {
            // The alias "pg" is shared with BuildSelectGroupsQuery, whose terms refer to it;
            // renaming one means renaming the other.
            var qb = SelectQueryBuilder.Create(SystemTables.ParameterGroups, "pg", Database);
            qb.AddField("pg", ParameterGroups.PK);
            BuildSelectGroupsQuery(qb);

            var objectIds = new List<int>();
            // All ids are read and the reader is disposed before any gateway update runs, so no
            // update runs while the reader is open.
            using (var reader = qb.ExecuteReader())
            {
                while (reader.Read())
                {
                    objectIds.Add(reader.GetInt32(0));
                }
            }

            if (objectIds.Count == 0)
            {
                return;
            }

            var gtw = new ParameterGroupsGateway(Database, DefaultSession);
            foreach (var groupId in objectIds)
            {
                // Deactivating before activating means every selected group ends up active, even
                // one that was already active.
                gtw.SetReferenceActivityStatus(groupId, false);
                gtw.SetReferenceActivityStatus(groupId, true);
            }
        }

        protected virtual void BuildSelectGroupsQuery(SelectQueryBuilder groupsSelect)
        {
            // ParameterGroup `Type` = Reference
            groupsSelect.Where.AddTerm("pg", ParameterGroups.Type, "=", (int)SelroLia.DOCs.Data.ParameterGroupType.Reference);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The action is visible only when it was given a non-empty name, and ToString returns that
        /// same name.
        /// </summary>
        public override bool Visible
        {
            get { return !string.IsNullOrEmpty(Name); }
        }
    }
}

/*
 * Assigns a class to the event handlers of a parameter group, with both the class and the group
 * given by GUID. Run first looks up the class primary key. Only when that id is positive does it
 * issue one UPDATE on the event handlers table, limited to rows whose group id is in a subquery
 * that selects the group by GUID.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class ChangeGroupEventHandlersClassAction : SetupAction
    {
        #region Fields

        /// <summary>
        /// GUIDs of the target group and class, fixed at construction.
        /// </summary>
        private Guid _groupGuid;
        private Guid _classGuid;

        #endregion

        #region Constructor

        public ChangeGroupEventHandlersClassAction(Guid groupGuid, Guid classGuid)
        {
            _groupGuid = groupGuid;
            _classGuid = classGuid;
        }

        #endregion

        protected override void Run(DatabaseSession session)
        {
            SelectQueryBuilder classesQuery = SelectQueryBuilder
                .Create(SystemTables.Classes, Database)
                .AddField(Fields.Classes.PK)
                .WithTerm(Fields.Classes.Guid, "=", Database.Escape(_classGuid), LogicalOperatorType.And);

            // A non-positive id skips the update, so handlers are never bound to such an id.
            var classId = classesQuery.ExecuteInt();
            if (classId > 0)
            {
                // The group is passed as a subquery rather than a resolved id, so a group GUID
                // that matches nothing updates no handlers.
                SelectQueryBuilder groupQuery = SelectQueryBuilder
                    .Create(SystemTables.ParameterGroups, Database)
                    .AddField(ParameterGroups.PK)
                    .WithTerm(ParameterGroups.Guid, "=", Database.Escape(_groupGuid), LogicalOperatorType.And);

                // Only handlers of the group that still have class 0 are changed; handlers
                // already bound to a class keep their binding, so rerunning is harmless.
                UpdateQueryBuilder.Create(SystemTables.EventHandlers, Database)
                    .SetFieldValue(EventHandlers.ClassID, classId)
                    .WithOneOfTerm(
                        EventHandlers.GroupID, groupQuery,
                        LogicalOperatorType.And)
                    .WithTerm(EventHandlers.ClassID, "=", 0, LogicalOperatorType.And)
                    .ExecuteNonQuery();
            }

        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}

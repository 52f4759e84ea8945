/*
 * Deletes parameters, given by GUID, from a parameter group and keeps the group's reference in
 * step. When the group GUID is empty, Run finds it from the first parameter: a subquery reads that
 * parameter's group id, and the outer query returns the GUID of the group with that key. Run then
 * loads the group and takes the master group's id when there is one. It deletes each listed
 * parameter found in the group and finally reactivates the reference on that id.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteParametersFromGroupAction : SetupAction
    {
        private Guid _guidGroup;
        private List<Guid> _guidParameters;

        /// <summary>
        /// A single parameter becomes a one-item list.
        /// </summary>
        public DeleteParametersFromGroupAction(Guid guidGroup, Guid guidParameter) :
            this(guidGroup, new List<Guid>(){ guidParameter}) 
        {
        }

        public DeleteParametersFromGroupAction(Guid guidGroup, List<Guid> guidParameters)
        {
            _guidGroup = guidGroup;
            _guidParameters = guidParameters;
        }

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ParametersGateway parametersGateway = new ParametersGateway(Database, DefaultSession);
            // Only the first GUID is used to find the group; listed parameters that are not in
            // that group are skipped by the Find below.
            if (_guidGroup == Guid.Empty && _guidParameters.Count > 0)
            {
                SelectQueryBuilder paramsSQ = SelectQueryBuilder.Create(
                    SystemTables.Parameters, Database);
                paramsSQ.AddField(Parameters.GroupID);
                paramsSQ.Where.AddTerm(
                    Parameters.Guid, "=", paramsSQ.Escape(_guidParameters[0]));

                SelectQueryBuilder groupsSQ = SelectQueryBuilder.Create(
                    SystemTables.ParameterGroups, Database);
                groupsSQ.AddField(ParameterGroups.Guid);
                groupsSQ.Where.AddOneOfTerm(
                    ParameterGroups.PK, paramsSQ);

                // When no group GUID comes back, the value falls back to Guid.Empty.
                _guidGroup = ValuesHelper.GetGuidValue(groupsSQ.ExecuteScalar(), Guid.Empty);
            }

            var group = parameterGroupGateway.GetParameterGroup(_guidGroup, true, true);
            if (group == null || group.Parameters == null)
            {
                return;
            }
            var masterGroup = parameterGroupGateway.GetMasterGroup(group);
            // Reference status is toggled on the master when the group has one, otherwise on the
            // group itself. For example, a group with key 5 and master 2 toggles 2.
            var masterId = masterGroup == null ? group.Key.Id : masterGroup.Key.Id;
            foreach (Guid parameterGuid in _guidParameters)
            {
                ParameterInfo parameter = group.Parameters.Find(parameterGuid);
                if (parameter != null)
                {
                    // An active reference is turned off once, before its first deletion; the
                    // status change stops it being turned off again.
                    if (group.ActivityStatus == GroupActivityStatus.Normal)
                    {
                        parameterGroupGateway.SetReferenceActivityStatus(masterId, false);
                        group.ActivityStatus = GroupActivityStatus.NeedRegenerate;
                    }
                    parametersGateway.DeleteParameterInfo(parameter.Key.Id);
                }
            }
            // Re-activates when any deletion turned the reference off, or when it was not active
            // at all; an active reference with no matching parameters is left as it was.
            if (group.ActivityStatus != GroupActivityStatus.Normal)
            {
                parameterGroupGateway.SetReferenceActivityStatus(masterId, true);
            }
        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}

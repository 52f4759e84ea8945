/*
 * Hidden setup action that links records of a parameter group to planning categories according to
 * a boolean parameter. Records where the parameter is false are linked to the category with
 * _planCategoryGuid, and records where it is true to the one with _actualCategoryGuid. Each set of
 * links is written by one INSERT ... SELECT into the link group, which fills MasterID with the
 * record Id and SlaveID with the Id of the category object.
 */
using System;
using Autofac;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateResourcesUsedPlanningCategoryAction : SetupAction
    {
        private static readonly Guid _planCategoryGuid = new Guid("194abf31-4cbb-45c3-80bb-af753d8e4441");
        private static readonly Guid _actualCategoryGuid = new Guid("75b36bd3-b0ab-4d52-80d8-c6af0af60cc7");
        private readonly Guid _parameterGroupGuid;
        private readonly Guid _isActualParameterGuid;
        private readonly Guid _planningCategoriesLinkGroupGuid;

        /// <summary>
        /// All three Guids come from the caller: the group to read, its boolean parameter and the
        /// link group to fill.
        /// </summary>
        public UpdateResourcesUsedPlanningCategoryAction(Guid parameterGroupGuid, Guid isActualParameterGuid, Guid planningCategoriesLinkGroupGuid)
        {
            _parameterGroupGuid = parameterGroupGuid;
            _isActualParameterGuid = isActualParameterGuid;
            _planningCategoriesLinkGroupGuid = planningCategoriesLinkGroupGuid;
        }

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

            // A null query, returned when the group or its parameter is not found, is skipped
            // through ?., and nothing is inserted.
            GetInsertQuery(false, _planCategoryGuid, parameterGroupsGateway)?.ExecuteNonQuery();
            GetInsertQuery(true, _actualCategoryGuid, parameterGroupsGateway)?.ExecuteNonQuery();
        }

        /// <summary>
        /// Looks up the reference group by referenceGuid and selects the Id of its row whose Guid
        /// equals categoryGuid. Returns -1 when the group itself is not found.
        /// </summary>
        private static int GetObjectId(Guid categoryGuid, Guid referenceGuid, ParameterGroupsGateway groupsGateway)
        {
            ParameterGroup group = groupsGateway.GetParameterGroup(referenceGuid, true, true, true, true);
            if (group == null)
                return -1;

            var queryBuilder = SelectQueryBuilder.Create(group, groupsGateway.Database);
            return (int)queryBuilder
                .AddField(SystemFields.Id)
                .WithTerm(SystemFields.Guid, OperationType.Equal, queryBuilder.Escape(categoryGuid))
                .ExecuteInt();
        }

        /// <summary>
        /// Builds, without running, the insert for one flag value. A missing source group or
        /// parameter returns null, while a missing category object or link group throws
        /// InvalidOperationException and stops the action.
        /// </summary>
        private InsertSelectQueryBuilder GetInsertQuery(bool masterIsActual, Guid slaveCategoryGuid, ParameterGroupsGateway groupsGateway)
        {
            ParameterGroup group = groupsGateway.GetParameterGroup(_parameterGroupGuid, true, true, true, true);
            if (group == null)
                return null;

            var parameter = group.Parameters.Find(_isActualParameterGuid);
            if (parameter == null)
                return null;

            var planningCategoriesId = GetObjectId(slaveCategoryGuid, SystemParameterGroups.PlanningCategories, groupsGateway);
            if (planningCategoriesId < 0)
                throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ObjectNotFoundInReference, slaveCategoryGuid, SystemParameterGroups.PlanningCategories));

            var linkGroup = groupsGateway.GetParameterGroup(_planningCategoriesLinkGroupGuid, true, true, true, true);
            if (linkGroup == null)
                throw new InvalidOperationException(string.Format(Resources.Strings.Messages.GroupNotFoundByNameError, _planningCategoriesLinkGroupGuid));
            
            var tableName = Alias(group);
            SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(group, tableName, Database);
            // Each selected row carries its own Id, aliased as MasterID, and the constant category
            // Id as SlaveID. The selection is limited to rows whose parameter equals
            // masterIsActual.
            selectQueryBuilder
                .AddField(tableName, SystemFields.Id, Field<LinkSystemFields>(LinkSystemFields.MasterID))
                .AddValueField(planningCategoriesId, Field<LinkSystemFields>(LinkSystemFields.SlaveID), true)
                .WithTerm(parameter, OperationType.Equal, Database.Escape(masterIsActual));

            return InsertSelectQueryBuilder.Create(linkGroup, selectQueryBuilder, Database)
                .AddInsertField(Field<LinkSystemFields>(LinkSystemFields.MasterID))
                .AddInsertField(Field<LinkSystemFields>(LinkSystemFields.SlaveID));
        }

        public override bool Visible => false;
        public override string ActionComment => Texts.UpdateResourcesUsedPlanningCategoryAction; 
    }
}

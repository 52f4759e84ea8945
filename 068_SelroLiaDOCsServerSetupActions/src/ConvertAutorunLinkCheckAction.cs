/*
 * Rewrites the enabled autorun value in the project management common parameters table in two
 * passes. First, enabled rows of project-class objects whose check-dependencies parameter is true
 * get the precheck value. Then remaining enabled rows of task-class objects get the inherited
 * value. Class membership comes from a correlated subquery linking each common parameters row to
 * the project management group by ObjectId and then to the classes table.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ConvertAutorunLinkCheckAction : SetupAction
    {
        private const int _autorunPrecheckValue = 3;
        private const int _autorunEnabledValue = 1;
        private const int _autorunInheritedValue = 2;
        private static readonly Guid _taskClassGuid = new Guid("c0bef497-cf64-44a7-9839-a704dc3facb2");
        private static readonly Guid _projectClassGuid = new Guid("9906a1e9-dc3b-4b27-a083-b3dba9ee8ed0");
        private static readonly Guid _autorunParameterGuid = new Guid("1a44f616-a5fe-471c-aca3-d3875f124b54");
        private static readonly Guid _checkDependenciesParameterGuid = new Guid("f2a622fe-5e18-4d51-8a13-94f8426e3783");

        public override string ActionComment => ServerResources.Strings.Texts.ConvertAutorunLinkCheckAction;

        protected override void Run(DatabaseSession session)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ParameterGroup pmReference = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProjectManagement);
            // A missing project management group ends the action silently. A missing common
            // parameters group throws with that group's name.
            if (pmReference == null)
                return;

            ParameterGroup cpReference =
                parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProjectManagementCommonParameters);
            if (cpReference == null)
                throw new InvalidOperationException(nameof(SystemParameterGroups.ProjectManagementCommonParameters));

            ParameterInfo checkDependenciesParameter = cpReference.Parameters.Find(_checkDependenciesParameterGuid);
            ParameterInfo autorunParameter = cpReference.Parameters.Find(_autorunParameterGuid);
            // If either parameter is undefined on the common parameters group, neither update
            // runs.
            if (checkDependenciesParameter == null || autorunParameter == null)
                return;

            var cpReferenceName = Table(cpReference);

            var projectClassExistsQuery = GetClassExistsQuery(_projectClassGuid, pmReference, cpReferenceName);
            // The project pass must run first. Rows it sets to the precheck value no longer equal
            // the enabled value, so the task pass cannot overwrite them.
            BuildProjectManagementUpdateQuery(autorunParameter, cpReferenceName, projectClassExistsQuery, _autorunPrecheckValue)
                .WithTerm(checkDependenciesParameter, OperationType.Equal, Database.Escape(true))
                .ExecuteNonQuery();

            var taskClassExistsQuery = GetClassExistsQuery(_taskClassGuid, pmReference, cpReferenceName);
            BuildProjectManagementUpdateQuery(autorunParameter, cpReferenceName, taskClassExistsQuery, _autorunInheritedValue)
                .ExecuteNonQuery();
        }

        /// <summary>
        /// Sets autorun to autorunValue only where it currently equals the enabled value and the
        /// class subquery matches. Callers may add terms before executing.
        /// </summary>
        private UpdateQueryBuilder BuildProjectManagementUpdateQuery(ParameterInfo autorunParameter, string cpReferenceName, Query classExistQuery, int autorunValue)
        {
            var query = UpdateQueryBuilder.Create(cpReferenceName, Database);
            query.SetFieldValue(autorunParameter, autorunValue)
                .WithTerm(autorunParameter, OperationType.Equal, _autorunEnabledValue)
                .Where.AddOneOfExistsTerm(classExistQuery);
            return query;
        }

        /// <summary>
        /// Selects the constant 1 from the project management group where its ObjectId equals the
        /// outer row's ObjectId. It also requires a classes row whose PK equals the group row's
        /// Guid field and whose Guid equals classGuid.
        /// </summary>
        private SelectQueryBuilder GetClassExistsQuery(Guid classGuid, ParameterGroup pmReference, string cpReferenceName)
        {
            string mainReferenceAlias = Alias(pmReference);

            var mainQuery = SelectQueryBuilder.Create(pmReference, mainReferenceAlias, Database)
                .AddValueField(1)
                .WithTerm(mainReferenceAlias, SystemFields.ObjectId, OperationType.Equal, cpReferenceName, SystemFields.ObjectId);

            string classAlias = AliasBuilder.BuildForEnumTable(SystemTables.Classes);
            var classExistQuery = SelectQueryBuilder.Create(SystemTables.Classes, classAlias, Database)
                .AddValueField(1)
                .WithTerm(classAlias, Classes.PK, OperationType.Equal, mainReferenceAlias, SystemFields.Guid)
                .WithTerm(classAlias, Classes.Guid, OperationType.Equal, mainQuery.Escape(classGuid));

            mainQuery.Where.AddOneOfExistsTerm(classExistQuery);
            return mainQuery;
        }
    }
}

/*
 * Switches on the default state change algorithm parameter in the project management reference.
 * The project management group and its full tree of child groups are loaded, and the group that
 * holds the parameter with the fixed Guid is found. That parameter is then set to true with one
 * UPDATE on that group's data, with no condition added here. A missing parameter throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	class SetDefaultStateChangeAlgorithmForExistingProjectsAction : SetupAction
	{
		private static readonly Guid _useDefaultStateChangeAlgorithmParamGuid = new Guid("03d8e9db-0e29-4bec-9424-aea3a4713abe");

		public SetDefaultStateChangeAlgorithmForExistingProjectsAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(Database, DefaultSession);

			var projectManagementGuid = SystemParameterGroups.ProjectManagement;

			var projectManagementGroup = gateway.GetParameterGroup(projectManagementGuid, true);

			// Проекты могут отсутствовать, не считаем, что это ошибка
			if (projectManagementGroup is null)
				return;

			// The cast needs the gateway to return a List<ParameterGroup> at runtime; any other
			// collection type throws InvalidCastException.
			var projectManagementTree = (List<ParameterGroup>)gateway.GetParameterGroupTree(projectManagementGroup.Key, LoadChildParameterGroupsMode.All);

			Tuple<ParameterGroup, ParameterInfo> nextStadiumRule = null;
			// The loop does not stop at a match, so when several groups in the tree hold the
			// parameter, the last one visited is the one updated.
			foreach (var project in projectManagementTree)
			{
				var parameter = project.Parameters.FirstOrDefault(v => v.Key.Guid == _useDefaultStateChangeAlgorithmParamGuid);
				if (parameter != null)
				{
					nextStadiumRule = Tuple.Create(project, parameter);
				}
			}

			if (nextStadiumRule is null)
				throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ParameterNotFoundInReference, _useDefaultStateChangeAlgorithmParamGuid, projectManagementGuid));

			var query = UpdateQueryBuilder.Create(nextStadiumRule.Item1, Database);
			query.SetFieldValue(nextStadiumRule.Item2, query.Escape(true));
			query.ExecuteNonQuery();
		}
	}
}

/*
 * Deletes object and owner access-rights rows that belong to table parameter groups implementing
 * object instances. Run reads the table-type parameter groups through the gateway and keeps only
 * those flagged IsObjectsInstancesImpl. If any remain, one delete on xAccessRights removes the
 * matching rows.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.DatabaseObjects;
	using static SelroLia.DOCs.DatabaseObjects.Fields;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	public class RemoveObjectAndAuthorInstancesAccessAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			var parameterGroups = parameterGroupsGateway.GetParameterGroups(ParameterGroupType.Table, 0, false, true)
				.Where(group => group.IsObjectsInstancesImpl).ToArray();

			// Returning here means the delete is never built with an empty list of group ids.
			if (parameterGroups.IsNullOrEmpty())
				return;

			// Both filters must match: the instance type is one of these groups, and the access
			// type is object or owner (author) access.
			DeleteQueryBuilder.Create(SystemTables.xAccessRights, Database)
				.WithOneOfTerm(xAccessRights.ReferenceID, parameterGroups.Select(x => x.Key.Id))
				.WithOneOfTerm(xAccessRights.AccessTypeID, new List<int> { (int) AccessTypeID.Object, (int) AccessTypeID.Owner })
				.ExecuteNonQuery(true);
		}

		public override string ActionComment
		{
			get
			{
				return Strings.Texts.RemoveObjectAndAuthorInstancesAccessAction;
			}
		}
	}
}

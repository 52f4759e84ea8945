/*
 * Looks up a parameter group by the GUID given at construction and applies default reference
 * access to its master group. Run initializes the access cache first and returns quietly when the
 * group does not exist. It throws NullReferenceException, with the group's MasterGroupId in the
 * message, when no master group is found. Hidden from the action list.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class SetDefaultParameterGroupAccessAction : SetupAction
	{
		public SetDefaultParameterGroupAccessAction(Guid guid)
		{
			_guid = guid;
		}


		protected override void Run(DatabaseSession session)
		{
			AccessCache.Instance.Initialize(Database);

			ParameterGroupsGateway referenceContext = new ParameterGroupsGateway(Database, DefaultSession);
			AccessGateway accessContext = new AccessGateway(referenceContext);

			ParameterGroup group = referenceContext.GetParameterGroup(_guid, false, true);
			if (group == null)
				return;

			ParameterGroup masterGroup = referenceContext.GetMasterGroup(group);
			if (masterGroup != null)
			{
				accessContext.SetDefaultReferenceAccess(masterGroup);
			}
			else
				throw new NullReferenceException(string.Format("{0} == null ({1}.{2} = {3})", "reference", "group", "MasterGroupId", group.MasterGroupId));
		}


		public override bool Visible { get { return false; } }


		private Guid _guid;
	}
}

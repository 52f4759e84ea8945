/*
 * Writes the default system-level access entries: one for the EvreTro access group with no user
 * set, and one granting the Administrate group to the administrators group. InitializeSystemCache
 * must run first because both group ids are read from AccessCache.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class SetDefaultSystemAccessAction : SetupAction
	{
		public SetDefaultSystemAccessAction()
		{
		}


		protected override void Run(DatabaseSession session)
		{
			AccessCache.InitializeSystemCache(session.Database);

			AccessGateway accessContext = new AccessGateway(session.Database, DefaultSession);
			AccessObject[] accesses = new[] { 
				new AccessObject { GroupId = AccessCache.AccessGroups[SystemAccessGroups.EvreTro] },
				new AccessObject { UserId = AccessCache.AdministratorsGroupId, GroupId = AccessCache.AccessGroups[SystemAccessGroups.System.Administrate] },
			};

			accessContext.SetAccess(0, 0, 0, accesses, null, false);
		}


		public override bool Visible { get { return false; } }
	}
}

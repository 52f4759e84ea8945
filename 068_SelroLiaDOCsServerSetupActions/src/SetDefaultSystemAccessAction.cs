/*
 * Writes default access entries with all three target identifiers set to zero: a User system
 * access group entry with no user, and an Administrate entry for the administrators group. The
 * access cache is initialized first because both entries read their group ids from it, and
 * SetAccess is called with force: true.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class SetDefaultSystemAccessAction : SetupAction
	{
		public SetDefaultSystemAccessAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var db = session.Database;

			AccessCache.Instance.Initialize(db);

			var accessGateway = new AccessGateway(db, DefaultSession);

			var accessObjects = new[]
			{
				new AccessObject { GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.SystemGroups.User] },
				new AccessObject { UserId = UsersGateway.AdministratorsGroupId, GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.SystemGroups.Administrate] }
			};
			accessGateway.SetAccess(0, 0, 0, accessObjects, null, force: true);
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.SetDefaultSystemAccessAction;
	}
}

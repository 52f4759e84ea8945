/*
 * Holds a user's task-access level on a mail account and converts it into the server data object.
 * Server data is turned into model form on load, and assigning a different Access value marks the
 * object modified.
 */
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailTasksAccessInfo : MailAccessInfo
	{
		private MailTasksAccess _access;

		internal MailTasksAccessInfo(User owner, Account account) : base(owner, account)
		{
		}

		internal MailTasksAccessInfo(ServerConnection connection, Data.Mail.MailTasksAccessInfo info) : base(connection, info)
		{
			// info.Access is converted through ToModel so the model never holds the server
			// representation.
			_access = info.Access.ToModel();
		}

		public override MailAccessType AccessType { get { return MailAccessType.Tasks; } }

		public MailTasksAccess Access
		{
			get
			{
				return _access;
			}
			set
			{
				// Equal assignments return early, so SetModified runs only on a real change.
				if (_access == value)
					return;

				_access = value;
				SetModified();
			}
		}

		public override Data.Mail.MailAccessInfo ToServer()
		{
			var info = new Data.Mail.MailTasksAccessInfo();

			info.AccessType = Data.Mail.MailAccessType.Tasks;
			info.Access = Access.ToServer();

			info.AccountId = AccountId;
			info.OwnerId = OwnerId;
			info.UserObjectId = UserObjectId;

			return info;
		}
	}
}

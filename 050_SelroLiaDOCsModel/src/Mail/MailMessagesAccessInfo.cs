/*
 * Mail access entry of the messages kind: built either from an owner and account or from server
 * data, whose access value it converts into the model form. It holds that access value and turns
 * itself back into server data through ToServer.
 */
namespace SelroLia.DOCs.Model.Mail
{
    /// <summary>
    /// Доступ работы с письмами.
    /// </summary>
    public class MailMessagesAccessInfo : MailAccessInfo
    {
        private MailMessagesAccess _access;

        /// <summary>
        /// This constructor leaves _access at its default value until Access is assigned.
        /// </summary>
        internal MailMessagesAccessInfo(SelroLia.DOCs.Model.References.Users.User owner, Account account)
            : base(owner, account)
        {
        }

        internal MailMessagesAccessInfo(ServerConnection connection, SelroLia.DOCs.Data.Mail.MailMessagesAccessInfo info)
            : base(connection, info)
        {
            this._access = info.Access.ToModel();
        }

        /// <summary>
        /// Вид доступа.
        /// </summary>
        public override MailAccessType AccessType
        {
            get { return MailAccessType.Messages; }
        }

        /// <summary>
        /// Доступ к письмам.
        /// </summary>
        /// <value>Доступ к письмам.</value>
        public MailMessagesAccess Access
        {
            get { return _access; }

            set
            {
                // Assigning the same value returns early, so SetModified runs only on a real
                // change.
                if (_access == value)
                    return;

                _access = value;

                SetModified();
            }
        }

        /// <summary>
        /// Получить данные для серверной части приложения.
        /// </summary>
        /// <returns>Данные для серверной части.</returns>
        public override SelroLia.DOCs.Data.Mail.MailAccessInfo ToServer()
        {
            SelroLia.DOCs.Data.Mail.MailMessagesAccessInfo info = new SelroLia.DOCs.Data.Mail.MailMessagesAccessInfo();

            // The server type tag is fixed to Messages, matching AccessType, so the server side
            // sees the same kind as the model.
            info.AccessType = SelroLia.DOCs.Data.Mail.MailAccessType.Messages;
            info.Access = this.Access.ToServer();
            info.AccountId = this.AccountId;
            info.OwnerId = this.OwnerId;
            info.UserObjectId = this.UserObjectId;

            return info;
        }
    }
}

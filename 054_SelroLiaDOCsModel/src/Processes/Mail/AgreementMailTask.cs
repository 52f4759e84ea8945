/*
 * Defines an agreement kind of process mail task that adds no behaviour of its own. It only
 * changes three flags inherited from ProcessMailTask: completion is always allowed, the accept
 * type is AllExecutors, and a single executor is not saved.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Permissions;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    public class AgreementMailTask : ProcessMailTask
    {
        public AgreementMailTask(ServerConnection connection)
            : base(connection)
        {
        }

        public AgreementMailTask(DOCsAccount account, object taskData)
            : base(account, taskData)
        {
        }

        protected override bool IsAlwaysCompleteTask
        {
            get { return true; }
        }

        /// <summary>
        /// Unlike ExceptionMailTask, this value does not depend on the number of recipients.
        /// </summary>
        public override MailTaskAcceptType AcceptType
        {
            get { return MailTaskAcceptType.AllExecutors; }
        }

        protected override bool SaveSingleExecutor
        {
            get { return false; }
        }
    }
}

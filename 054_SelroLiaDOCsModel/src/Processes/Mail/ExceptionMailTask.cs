/*
 * Base for exception mail tasks that fixes flags inherited from ProcessMailTask: such a task
 * cannot be suspended, is always completed, uses no complex exit and saves a single executor.
 */
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    public abstract class ExceptionMailTask : ProcessMailTask
    {
        public ExceptionMailTask(ServerConnection connection)
            : base(connection)
        {
        }

        public ExceptionMailTask(DOCsAccount account, object taskData)
            : base(account, taskData)
        {
        }

        public override bool CanSuspend
        {
            get { return false; }
        }

        public override MailTaskAcceptType AcceptType
        {
            // A task with exactly one recipient uses AllExecutors. Any other count, such as three
            // addressees or none, gives FirstExecutor.
            get { return To.Count == 1 ? MailTaskAcceptType.AllExecutors : MailTaskAcceptType.FirstExecutor; }
        }

        protected override bool IsAlwaysCompleteTask
        {
            get { return true; }
        }

        protected override bool UseComplexExit
        {
            get { return false; }
        }

        protected override bool SaveSingleExecutor
        {
            get { return true; }
        }
    }
}

/*
 * Represents a mail task tied to a project element, keeping the responsible user, the element and
 * the copy recipients in a data object that is created on first use and stored as XML through
 * GetData and SetData. Cancel, Complete, Suspend and Restore first try to move the linked element
 * to the matching state and then run the base behavior. That state change passes through an event
 * raised on the element's reference, a license check and the CanChangeElementState callback, which
 * must return true. After the base send, Send writes the responsible user and controller back to
 * the element and mails a plain-text notice to the copy recipients.
 */
using System;
using System.Text;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Events;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
    public class ProjectManagementMailTask : MailTask
    {
        /// <summary>
        /// Receives the localized confirmation message and decides whether the element's state
        /// really changes; while it is null, this task never changes the element's state.
        /// </summary>
        public Func<string, bool> CanChangeElementState { get; set; }

        public ProjectManagementMailTask(ServerConnection connection) : base(connection)
        {
        }

        public ProjectManagementMailTask(DOCsAccount account, object data) : base(account, data)
        {
        }

        /// <summary>
        /// Chains to the connection constructor using the element's own connection, takes the
        /// responsible user from Answerable, wraps the controller only when one is set, and
        /// attaches the element itself.
        /// </summary>
        public ProjectManagementMailTask(ProjectElement projectElement)
            : this(projectElement.Reference.Connection)
        {
            ProjectElement = projectElement;
            Responsible = projectElement.Answerable;

            if (projectElement.Controller != null)
                Controller = new MailUser(projectElement.Controller);

            Attachments.Add(new ObjectAttachment(ProjectElement));
        }

        public override bool CanReject
        {
            get { return false; }
        }

        /// <summary>
        /// Set only by CancelWithoutChangeState and never reset, so after that call every later
        /// state change request on this instance is ignored.
        /// </summary>
        private bool LockChangeProjectElementState { get; set; }

        public User Responsible
        {
            get { return Data.Responsible; }
            set { Data.Responsible = value; }
        }

        public ProjectElement ProjectElement
        {
            get { return Data.ProjectElement; }
            set { Data.ProjectElement = value; }
        }

        public User[] CopyTo
        {
            get { return Data.GetCopyTo(); }
            set { Data.SetCopyTo(value); }
        }
        
        private ProjectManagementMailTaskData _data;

        /// <summary>
        /// Created lazily so GetData can tell a task whose data was never touched (stored as an
        /// empty string) from one that has data.
        /// </summary>
        internal ProjectManagementMailTaskData Data => _data ?? (_data = new ProjectManagementMailTaskData(this));

        public override bool Cancel(string comment = null)
        {
            ChangeProjectElementState(ProjectElementState.Aborted);
            return base.Cancel(comment);
        }

        public override bool Complete(string comment, object state = null)
        {
            // The element is marked Completed only when no responsible user is set or the account
            // owner is that user; otherwise only the mail task itself completes.
            if (Responsible == null || Responsible.SystemFields.Id == Account.OwnerId)
            {
                ChangeProjectElementState(ProjectElementState.Completed);
            }

            return base.Complete(comment, state);
        }

        public override bool Suspend()
        {
            if (Responsible == null || Responsible.SystemFields.Id == Account.OwnerId)
            {
                ChangeProjectElementState(ProjectElementState.Suspended);
            }
            return base.Suspend();
        }

        public override bool Restore()
        {
            ChangeProjectElementState(ProjectElementState.Executing);
            return base.Restore();
        }

        /// <summary>
        /// Checks run in order: lock, missing element or same state; the element's own
        /// CanChangeState; a known action name; the event; the EditProjects license; and finally
        /// the callback. Any failing step leaves the element unchanged.
        /// </summary>
        private void ChangeProjectElementState(ProjectElementState state)
        {
            if (LockChangeProjectElementState || ProjectElement == null || ProjectElement.State == state)
                return;

            if (!ProjectElement.CanChangeState(state, false))
                return;

            string actionName;
            switch (state)
            {
                case ProjectElementState.Aborted:
                    actionName = Texts.Abort;
                    break;
                case ProjectElementState.Completed:
                    actionName = Texts.Complete;
                    break;
                case ProjectElementState.Suspended:
                    actionName = Texts.Suspend;
                    break;
                case ProjectElementState.Executing:
                    actionName = Texts.Start;
                    break;
                // Only the four states used by Cancel, Complete, Suspend and Restore have an
                // action name; any other state returns here.
                default:
                    return;
            }

            var changeStateMessage = string.Format(Messages.ExecuteActionOnLinkedTask, actionName, ProjectElement);

            var args = new MailTaskStateChangedEventArgs(this, state);

            // Handlers receive the element and the args; setting Handled makes the default change
            // below stop.
            ProjectElement.Reference.ParameterGroup.EventHandlers.RaiseEvent(ProjectManagementEvents.MailTaskStateChangedEvent, new MacroContext(ProjectElement, args));

            if (args.Handled)
                return;

            if (!Account.Connection.HasLicense(LicenseFunction.EditProjects))
                return;

            // Copied to a local so the null check and the call use the same delegate.
            var changeStateEvent = CanChangeElementState;

            if (changeStateEvent != null && changeStateEvent(changeStateMessage))
            {
                ProjectElement.ChangeState(state);
            }
        }

        protected sealed override string GetData()
        {
            // With no data object created there is nothing to store; reading Data here would
            // otherwise create an empty one.
            if (_data == null)
                return string.Empty;
            return XmlSerializerManager.Serialize(Data, Account.Connection, true, true);
        }

        protected sealed override void SetData(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return;

            _data = XmlSerializerManager.Deserialize<ProjectManagementMailTaskData>(xml, Account.Connection,
                true);
            // The deserialized object comes without the back-reference that the lazy Data property
            // passes in through its constructor, so it is set here.
            _data.Task = this;
        }

        public override void Send()
        {
            base.Send();

            if (ProjectElement == null)
                return;

            // The responsible user is written only when the element has none, so an existing
            // Answerable is kept.
            if (ProjectElement.Answerable == null && Responsible != null)
                ProjectElement.Modify(p => p.Answerable = Responsible, true);

            var controllerUser = Controller?.User;

            // The controller is always synced, including clearing the element's controller when
            // the task has none.
            if (ProjectElement.Controller != controllerUser)
                ProjectElement.Modify(p => p.Controller = controllerUser, true);

            SendCopyTo();
        }

        private void SendCopyTo()
        {
            // No message is built when there are no copy recipients.
            if (CopyTo == null || CopyTo.Length == 0)
                return;

            var message = new MailMessage(Account);

            foreach (var user in CopyTo)
                message.To.AddUser(user);

            message.Subject = string.Format(Strings.Texts.NotifyCopyToSubject, Subject);
            message.BodyType = MailBodyType.Text;

            var builder = new StringBuilder();
            builder.AppendLine(string.Format(Texts.MailProjectHasNewTask, ProjectElement.Project));
            builder.AppendLine();
            builder.AppendLine(string.Empty.PadRight(50, '-'));
            builder.AppendFormat("{0}: {1}", Strings.Texts.FromText, From).AppendLine();
            // The f format prints the full date with a short time.
            builder.AppendFormat("{0}: {1:f}", Strings.Texts.SentText, SentDate.Value).AppendLine();
            builder.AppendFormat("{0}: {1}", Strings.Texts.ExecutorsText, Executors).AppendLine();
            builder.AppendFormat("{0}: {1}", Strings.Texts.SubjectText, Subject).AppendLine();

            message.Body = builder.ToString();

            // The notice carries the same attachments as the task, including the element added by
            // the element constructor.
            foreach (var attachment in Attachments)
                message.Attachments.Add(attachment);

            message.Send();
        }

        /// <summary>
        /// The lock is set before Cancel so the element keeps its current state while the task
        /// itself is cancelled.
        /// </summary>
        public void CancelWithoutChangeState()
        {
            LockChangeProjectElementState = true;
            Cancel(null);
        }
    }
}

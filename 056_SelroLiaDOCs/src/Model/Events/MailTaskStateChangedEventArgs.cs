/*
 * Carries the data of a state change of a mail task's project element: the task, the requested new
 * state and the state read from the element when the arguments are built. The element goes to the
 * base as the changed object, while Sender reports the mail task itself.
 */
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Events
{
    public class MailTaskStateChangedEventArgs : SpecialObjectChangedEventArgs
    {
        public MailTaskStateChangedEventArgs(ProjectManagementMailTask mailTask, ProjectElementState newState) : base(mailTask.ProjectElement)
        {
            MailTask = mailTask;
            NewState = newState;
            // Read from the element at construction, so the arguments must be created before the
            // new state is applied, or OldState will equal NewState.
            OldState = mailTask.ProjectElement.State;
        }

        /// <summary>
        /// Старое состояние.
        /// </summary>
        public ProjectElementState OldState { get; }

        /// <summary>
        /// Новое состояние.
        /// </summary>
        public ProjectElementState NewState { get; }

        /// <summary>
        /// Почтовая задача.
        /// </summary>
        public ProjectManagementMailTask MailTask { get; }

        /// <summary>
        /// Обработано ли событие.
        /// </summary>
        public bool Handled { get; set; }

        public override object Sender => MailTask;
    }
}

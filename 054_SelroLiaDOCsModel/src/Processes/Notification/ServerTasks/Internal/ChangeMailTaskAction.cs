/*
 * Server task action that pushes a change of a process step onto the mail task linked to that
 * step. It resolves the storage for the data and asks the connection's DOCs mail account for the
 * tasks of the active step. It works on the first task only, and only if that task is a
 * ProcessMailTask. End date, progress and suspension are applied to that task according to flags
 * in the data. The task is saved once at the end, and only if something changed.
 */
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
    /// <summary>
    /// Действие, обрабатывающее событие отправки почты.
    /// </summary>
    public class ChangeMailTaskAction : ProcessesTaskAction
    {
        /// <summary>
        /// Создает новое действие, обрабатывающее событие отправки почты.
        /// </summary>
        public ChangeMailTaskAction()
        {
            // Nothing.
        }

        /// <summary>
        /// Создает новое действие, обрабатывающее событие отправки почты.
        /// </summary>
        public ChangeMailTaskAction(ChangeMailActionData data) : base(data)
        {
            // Nothing.
        }

        /// <inheritdoc />
        public override string Name => Texts.ChangeMailItemActionText;

        /// <summary>
        /// Данные.
        /// </summary>
        [XmlIgnore]
        public ChangeMailActionData Data => base.Data as ChangeMailActionData;

        /// <inheritdoc />
        protected override (bool success, string errorText) OnProcessPausedExecuting()
        {
            // Routes the paused hook to the same update, so the mail task follows the step even
            // while the process is paused.
            return Executing();
        }

        /// <inheritdoc />
        protected override (bool success, string errorText) Executing()
        {
            // The storage is resolved first because the task lookup on the next line needs it.
            var storage = ProcessesReferencesStorage.GetStorage(Data);
            var tasks = Data.Connection.Mail.DOCsAccount.GetActiveActionTasks(Data.ActiveActionGuid, storage);
            // Only the first task returned is used; an empty result, or a first task of another
            // type, ends the action with success and no changes.
            if (!(tasks.FirstOrDefault() is ProcessMailTask task))
            {
                return (true, null);
            }

            if (Data.ChangeEndDate && task.CanChangeEndDate)
            {
                // A default EndDate sets the task's end date to null; the whole change is skipped
                // when the task reports that its end date cannot be changed.
                task.EndDate = Data.EndDate == default ? null : Data.EndDate;
            }

            if (Data.UpdateProgress)
            {
                // The task object itself is passed, so whatever the manager changes on it is
                // persisted by the single save below.
                EventsManager.Mail.UpdateActiveActionProgress(Data.ActiveAction, task);
            }

            if (Data.UpdateSuspended)
            {
                EventsManager.Mail.UpdateActiveActionSuspended(Data.ActiveAction, task);
            }

            // Saving only when IsModified avoids a write when no flag applied or the values stayed
            // the same.
            if (task.IsModified)
            {
                task.Save();
            }

            return (true, null);
        }
    }
}

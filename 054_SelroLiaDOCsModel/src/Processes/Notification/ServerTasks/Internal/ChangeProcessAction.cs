/*
 * Server task action that applies a new planned end time to a process through
 * EventsManager.Duration. Data is the base data cast to ChangeProcessActionData. The paused,
 * completed and terminated hooks all route to Executing, so the change is applied in any of those
 * process states. The action always reports success; a missing process or an unset flag simply
 * means nothing is changed.
 */
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Events;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
    /// <summary>
    /// Действие, обрабатывающее событие изменения процесса.
    /// </summary>
    public class ChangeProcessAction : ProcessesTaskAction
    {
        /// <summary>
        /// Создает новое действие, обрабатывающее событие изменения процесса.
        /// </summary>
        public ChangeProcessAction()
        {
            // Nothing.
        }

        /// <summary>
        /// Создает новое действие, обрабатывающее событие изменения процесса.
        /// </summary>
        public ChangeProcessAction(ChangeProcessActionData data) : base(data)
        {
            // Nothing.
        }

        /// <inheritdoc />
        public override string Name => Texts.ChangeProcessActionText;

        /// <summary>
        /// Данные.
        /// </summary>
        [XmlIgnore]
        public ChangeProcessActionData Data => base.Data as ChangeProcessActionData;

        /// <inheritdoc />
        protected override (bool success, string errorText) OnProcessPausedExecuting()
        {
            // Paused processes get the same plan end time handling as running ones.
            return Executing();
        }

        /// <inheritdoc />
        protected override (bool success, string errorText) OnProcessCompletedExecuting()
        {
            // A completed process can still have its planned end time rewritten by this action.
            return Executing();
        }

        /// <inheritdoc />
        protected override (bool success, string errorText) OnProcessTerminatedExecuting()
        {
            return Executing();
        }

        /// <inheritdoc />
        protected override (bool success, string errorText) Executing()
        {
            // The process is read once from the data and reused for the check and the call below.
            var process = Data.Process;
            // When the data has no process, nothing is changed and success is still reported.
            if (process == null)
            {
                return (true, null);
            }


            // The plan end time changes only when the data sets this flag; otherwise the action
            // makes no change.
            if (Data.ChangePlanEndTime)
            {
                EventsManager.Duration.ChangePlanEndTime(process, Data.PlanEndTime);
            }
            // Success is reported whether or not a change was applied.
            return (true, null);
        }
    }
}

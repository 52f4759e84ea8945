/*
 * Server task action that applies planned end time changes to a single process step, choosing the
 * update by the step's concrete type. User-state steps can receive both a step plan end time and a
 * plan end time within the process. Duration-state steps can receive only the step plan end time.
 * Any other type, or a null step, is left unchanged. Every Duration call passes true as its third
 * argument. All three process-state hooks route to Executing, and success is always returned.
 */
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.References.Configurations;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Events;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
    /// <summary>
    /// Действие, обрабатывающее события изменения действия процесса.
    /// </summary>
    public class ChangeProcessActionAction : ProcessesTaskAction
    {
        /// <summary>
        /// Создает новое действие, обрабатывающее события изменения действия процесса.
        /// </summary>
        public ChangeProcessActionAction()
        {
            // Nothing.
        }

        /// <summary>
        /// Создает новое действие, обрабатывающее события изменения действия процесса.
        /// </summary>
        public ChangeProcessActionAction(ChangeProcessActionActionData data) : base(data)
        {
            // Nothing.
        }

        /// <inheritdoc />
        public override string Name => Texts.ChangeProcessActionActionText;

        /// <summary>
        /// Данные.
        /// </summary>
        [XmlIgnore]
        public ChangeProcessActionActionData Data => base.Data as ChangeProcessActionActionData;

        /// <inheritdoc />
        protected override (bool success, string errorText) OnProcessPausedExecuting()
        {
            // A paused process still gets its step deadlines updated through the same path.
            return Executing();
        }

        /// <inheritdoc />
        protected override (bool success, string errorText) OnProcessCompletedExecuting()
        {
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
            // The step is read once so the type tests below work on the same object.
            var processAction = Data.ProcessAction;
            // For a user-state step the two flags are checked independently; for example,
            // ChangePlanEndTime false and ChangePlanEndTimeInProcess true give only the in-process
            // update.
            if (processAction is UserStateProcessActionReferenceObject userStateProcessAction)
            {
                if (Data.ChangePlanEndTime)
                {
                    EventsManager.Duration.ChangePlanEndTime(userStateProcessAction, Data.PlanEndTime, true);
                }

                if (Data.ChangePlanEndTimeInProcess)
                {
                    // The in-process plan end time is offered only for user-state steps; a
                    // duration-state step with this flag set ignores it.
                    EventsManager.Duration.ChangePlanEndTimeInProcess(userStateProcessAction, Data.PlanEndTimeInProcess, true);
                }
            }
            else
            {
                // The type test and the flag check are combined, so a duration-state step without
                // ChangePlanEndTime is skipped, just like a step of any other type.
                if (processAction is DurationStateProcessActionReferenceObject durationStateProcessAction && Data.ChangePlanEndTime)
                {
                    EventsManager.Duration.ChangePlanEndTime(durationStateProcessAction, Data.PlanEndTime, true);
                }
            }

            // Success is reported even when the step type matched no branch.
            return (true, null);
        }
    }
}

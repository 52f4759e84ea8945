/*
 * Server task action that keeps the register of active process steps in step with a process
 * change. It checks the type of the attached data and then appends, moves or removes an active
 * step through EventsManager.ActiveActions. The paused, completed and terminated hooks all route
 * to Executing, so the same update runs whatever state the process is in. Both IsSystem and
 * IsNeedBlock are true and sealed.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
    /// <summary>
    /// Действие перемещения шага процесса.
    /// </summary>
    [Serializable]
    public class ChangeActiveAction : ProcessesTaskAction
    {
        /// <summary>
        /// Создает действие перемещения шага процесса.
        /// </summary>
        public ChangeActiveAction()
        {
            // Nothing.
        }

        /// <summary>
        /// Создает действие перемещения шага процесса.
        /// </summary>
        public ChangeActiveAction(ProcessActionContextData data) : base(data)
        {
            // Nothing.
        }

        /// <inheritdoc />
        public override string Name => Texts.MoveActiveActionOfBusinessProcessText;

        /// <inheritdoc />
        internal sealed override bool IsSystem => true;

        /// <inheritdoc />
        internal sealed override bool IsNeedBlock => true;

        /// <inheritdoc />
        protected override (bool success, string errorText) OnProcessPausedExecuting()
        {
            // Forwarding to Executing means a paused process still gets its active step register
            // updated.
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
            // Chooses the branch from the runtime type of Data; any other type, including null,
            // makes no change and still reports success.
            switch (Data)
            {
                case StateContextData data:
                    // An empty ActiveActionGuid means the step has no entry in the register yet,
                    // so it is appended; a non-empty guid names an existing entry, which is moved.
                    if (data.ActiveActionGuid == Guid.Empty)
                    {
                        EventsManager.ActiveActions.Append(data);
                    }
                    else
                    {
                        EventsManager.ActiveActions.Move(data);
                    }
                    break;
                // Data of the step-change type removes the active step instead of adding or moving
                // one.
                case ChangeProcessActionActionData data:
                    EventsManager.ActiveActions.Remove(data);
                    break;
            }

            // Success is returned in every case; a failure can surface only as an exception from
            // the ActiveActions calls.
            return (true, null);
        }
    }
}

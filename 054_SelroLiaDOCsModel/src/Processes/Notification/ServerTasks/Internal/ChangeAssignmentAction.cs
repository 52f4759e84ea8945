/*
 * Server task action that applies a recorded change of an assignment through EventsManager.Mail.
 * The change can cover the end date, the progress and the suspended flag. Data is the base data
 * cast to ChangeAssignmentActionData. Each of the three updates runs only when its own flag in
 * that data is set, so one task can carry any mix of them. The paused hook routes to Executing, so
 * the change still applies while the process is paused.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.ExtensionMethods;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurations;
using SelroLia.DOCs.Model.References.Constants;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
    /// <summary>
    /// Действие, обрабатывающее события обновления задания.
    /// </summary>
    public class ChangeAssignmentAction : ProcessesTaskAction
    {
        /// <summary>
        /// Создает новое действие, обрабатывающее события обновления задания.
        /// </summary>
        public ChangeAssignmentAction()
        {
            // Nothing.
        }

        /// <summary>
        /// Создает новое действие, обрабатывающее события обновления задания.
        /// </summary>
        public ChangeAssignmentAction(ChangeAssignmentActionData data) : base(data)
        {
            // Nothing.
        }

        /// <inheritdoc />
        public override string Name => Texts.ChangeAssignmentActionText;

        /// <summary>
        /// Данные.
        /// </summary>
        [XmlIgnore]
        public ChangeAssignmentActionData Data => base.Data as ChangeAssignmentActionData;

        /// <inheritdoc />
        protected override (bool success, string errorText) OnProcessPausedExecuting()
        {
            // A paused process still gets the assignment update; no other process-state hook is
            // overridden here.
            return Executing();
        }

        /// <inheritdoc />
        protected override (bool success, string errorText) Executing()
        {
            // The base data must be a ChangeAssignmentActionData, because the as-cast in Data
            // yields null for any other type.
            if (Data.ChangeEndDate)
            {
                // Receives the whole data object together with the new end date, unlike the
                // progress and suspension updates below, which receive only the active step.
                EventsManager.Mail.UpdateAssignmentEndDate(Data, Data.EndDate);
            }

            if (Data.UpdateProgress)
            {
                // Checked independently of the end-date flag, so progress can change without
                // touching the date.
                EventsManager.Mail.UpdateActiveActionProgress(Data.ActiveAction, Data.Progress);
            }

            if (Data.UpdateSuspended)
            {
                // The suspended state is applied last, after the end date and progress.
                EventsManager.Mail.UpdateActiveActionSuspended(Data.ActiveAction, Data.Suspended);
            }

            // Success is returned unconditionally once the flagged updates have run.
            return (true, null);
        }
    }
}

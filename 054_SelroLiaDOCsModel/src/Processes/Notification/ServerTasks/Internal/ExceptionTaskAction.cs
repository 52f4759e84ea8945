/*
 * Server task action that re-raises a process exception recorded in its data, after optionally
 * clearing the pending tasks of the failed step. When the exception is an error tied to an active
 * step, it collects the other server tasks of the same process that belong to that step. It
 * deletes them from the workflow dispatcher and from the server task manager before throwing.
 * Loading the process also loads its procedure relation with minimal settings.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurations;
using SelroLia.DOCs.Model.References.Constants;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
    /// <summary>
    /// Действие, обрабатывающее события появления исключений.
    /// </summary>
    public class ExceptionTaskAction : ProcessesTaskAction
    {
        /// <summary>
        /// Создает новое действие, обрабатывающее события появления исключений.
        /// </summary>
        public ExceptionTaskAction()
        {
            // Nothing.
        }

        /// <summary>
        /// Создает новое действие, обрабатывающее события появления исключений.
        /// </summary>
        public ExceptionTaskAction(ExceptionContextData data) : base(data)
        {
            // Nothing.
        }

        /// <inheritdoc />
        public override string Name => Texts.HandlingExceptionsInBusinessProcessText;

        /// <summary>
        /// Данные.
        /// </summary>
        [XmlIgnore]
        public ExceptionContextData Data => base.Data as ExceptionContextData;

        /// <inheritdoc />
        protected override (bool success, string errorText) Executing()
        {
            // Without sub-data both guids stay empty, and the empty active step guid rules out the
            // cleanup below.
            var processGuid = Data.SubData?.ProcessGuid ?? Guid.Empty;
            // The active step guid is derived by the dispatcher helper from the sub-data, the same
            // way it is derived from each task in the filter below.
            var activeActionGuid = Data.SubData == null ? Guid.Empty : WorkflowDispatcherHelper.GetActiveActionGuid(Data.SubData);
            // Only errors are cleaned up; warnings and exceptions with no step go straight to the
            // rethrow. Example: an Error for step G deletes every task of the process whose step
            // guid is G, except the task running this action.
            if (Data.Exception.ExceptionType == NativeException.Type.Error && activeActionGuid != Guid.Empty)
            {
                // Если это ошибка шага, то удаляем всю его последовательность
                var sequenceTasks = new ProcessServerTaskManager(Data.Connection).GetTasks(processGuid, null)
                    .Where(t => t.Guid != Task.Guid && WorkflowDispatcherHelper.GetActiveActionGuid(t) == activeActionGuid).ToArray();
                // The same array goes first to the dispatcher's sequence cleanup and then to the
                // server task deletion on the next line.
                WorkflowDispatcher.DeleteSequenceTasks(sequenceTasks);
                ServerTaskManager.DeleteTasks(sequenceTasks);
            }

            // Бросаем
            Data.Throw();
            // Reached only if Data.Throw returns without throwing; in that case the action reports
            // success.
            return (true, null);
        }

        /// <inheritdoc />
        protected override void OnLoadProcess(LoadSettings loadSettings)
        {
            // Прогружаем процедуру процесса
            ProcedureLoadSettings.FillMin(loadSettings.AddRelation(ProcessReferenceObject.Relations.Procedure));
        }
    }
}

/*
 * Handles an assignment raised by a process exception and lets the user complete, terminate,
 * ignore or replan it. Each public action picks an exit code and calls the private Complete. That
 * method checks administrator rights when terminating and requires an active action. It then
 * completes the base assignment with any chosen branches. Finally it exits the exception state
 * with the initiator, comment, next objects and users, and variable changes. The parameterless
 * Complete works only when the state does not wait for a user decision. The overload that takes
 * decision data works only when it does.
 */
using SelroLia.DOCs.Model.Notifications.Notifications;
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.References.Assignments
{
    /// <summary>
    /// Представляет объект справочника преднозначения процесса, описывающий бизнес-объект задания на перепланирование процесса.
    /// </summary>
    public class DurationExceptionProcessAssignmentReferenceObject : ExceptionProcessAssignmentReferenceObject, ISupportTerminateExceptionTask, ISupportTask, ISupportCompleteExceptionTask, ISupportCompleteWithDecisionExceptionTask, ISupportReplanExceptionProcessAssignment, ISupportIgnoreExceptionTask
    {
        /// <summary>
        /// Завершает задание на перепланирование процесса.
        /// (Указываются стандартные значения параметров, присвоенные любому завершаемому заданию.)
        /// </summary>
        /// <returns>Значение <see langword="true"/>, если операция прошла успешно, в противном случае — значение <see langword="false"/>.</returns>
        public bool Complete()
        {
            // The exception state must exist. If it is missing, this throws an
            // ArgumentNullException naming State instead of returning false.
            var state = this.Data.GetExceptionState() ?? throw new ArgumentNullException(nameof(this.Data.State));

            // A plain completion is refused with the state's text when the state expects the user
            // to choose a decision.
            if(state.IsUserDecides)
                throw new InvalidOperationException( state.ToString());

            return Complete(DurationExceptionMailTask.ExitCodeType.Complete);
        }

        /// <summary>
        /// Завершает задание на исключение.
        /// </summary>
        /// <param name="solutionData">Информация о решении.</param>
        /// <returns><b>true</b> - если завершено, <b>false</b> - если не завершено.</returns>
        public bool Complete(ProcessTaskDecisionData solutionData)
        {
            var state = this.Data.GetExceptionState() ?? throw new ArgumentNullException(nameof(this.Data.State));

            if(!state.IsUserDecides)
                throw new InvalidOperationException(state.ToString());

            // OnComplete runs before the shared completion path, so it has already run even if
            // that path later returns false.
            this.OnComplete(solutionData);

            return Complete(DurationExceptionMailTask.ExitCodeType.Complete, solutionData.Solutions, solutionData.Comment, solutionData.VariableChanges, solutionData.LocalVariableChanges);
        }

        /// <summary>
        /// Завершает задание на перепланирование процесса.
        /// </summary>
        /// <param name="comment">Комментарий пользователя.</param>
        /// <returns>Значение <see langword="true"/>, если операция прошла успешно, в противном случае — значение <see langword="false"/>.</returns>
        public bool Terminate(string comment = null)
        {
            // Termination carries no solutions; the private Complete demands administrator rights
            // for it.
            return Complete(DurationExceptionMailTask.ExitCodeType.Terminate, null, comment);
        }

        public bool Ignore()
        {
            return Complete(DurationExceptionMailTask.ExitCodeType.Ignore);
        }

        public bool Replan(ProcessAssignmentReferenceObject newAssignment, ProcessTaskDecisionData solutionData = null)
        {
            if (newAssignment == null)
                throw new ArgumentNullException(nameof(newAssignment));
            // Replanning passes no solutions or comment. It passes only the optional variable
            // changes, which are null when solutionData is null, and the new assignment, whose
            // extended data is sent on exit.
            return Complete(DurationExceptionMailTask.ExitCodeType.Replan, null, null, solutionData?.VariableChanges, solutionData?.LocalVariableChanges, newAssignment);
        }

        private bool Complete(DurationExceptionMailTask.ExitCodeType exitCode, Guid[] solutionGuids = null, string comment = null, ProcessVariableCollection variableChanges = null, ProcessVariableCollection localVariableChanges = null, ProcessAssignmentReferenceObject replanAssignment = null)
        {
            bool isTerminate = exitCode == DurationExceptionMailTask.ExitCodeType.Terminate;

            ProcessReferenceObject process = Data.Process;
            ActiveActionReferenceObject activeAction = Data.ActiveAction;

            // Termination needs the cached administrator flag of the active action. Only when
            // there is no active action does it check the process's flag instead. With neither, it
            // fails.
            if (isTerminate)
            {
                if (activeAction != null)
                {
                    if (!activeAction.GetIsAdministratorCachedValue())
                        return false;
                }
                else if (process != null)
                {
                    if (!process.GetIsAdministratorCachedValue())
                        return false;
                }
                else
                    return false;
            }

            // Every exit code needs an active action. So a termination allowed through the
            // process's administrator flag still returns false here when the active action is
            // missing.
            if (activeAction == null)
                return false;

            // Branches are resolved only for the Complete exit code. For Complete without decision
            // data the GUIDs are null, so FindSolutions yields null.
            List<References.Procedures.BranchObject> solutions = exitCode == DurationExceptionMailTask.ExitCodeType.Complete ? FindSolutions(activeAction, solutionGuids) : null;

            // If the base completion fails, the exception state is left untouched.
            if (!base.Complete(activeAction, solutions, comment))
                return false;

            // Exit is called only when the state is an ExceptionObject; any other state makes the
            // whole call return false.
            if (!(this.Data.State is Procedures.ExceptionObject exceptionState))
                return false;

            // Next users are passed only when the data marks them as set; otherwise Exit receives
            // null.
            var nextUsers = Data.IsSetNextUser ? Data.NextUsers : null;

            var replanAssignmentJson = replanAssignment.GetExtendedDataString();
            // The initiator is the credentials user when the current user holds the role through
            // credentials, otherwise the connection's client user.
            var initiator = IsCurrentUserHasRoleByCredentials(out var credentialsUser) ? credentialsUser : Reference.Connection.ClientView.GetUser();
            var processComment = CommentInfo.Make(initiator, comment, true);
            // Null solution GUIDs become an empty array, so Exit always receives an array. The
            // exit code is passed as its integer value.
            return exceptionState.Exit(Data.ActiveAction, (int)exitCode, solutionGuids ?? Array.Empty<Guid>(), Data.NextObjects, nextUsers, initiator, processComment, replanAssignmentJson, variableChanges, localVariableChanges);
        }

        internal DurationExceptionProcessAssignmentReferenceObject(AssignmentReference reference) : base(reference)
        {

        }
    }
}

/*
 * Implements an exception mail task that its user can leave by terminating, completing, completing
 * with a decision, replanning or ignoring. Each entry point narrows down to the six-argument
 * Complete. That method checks rights for Terminate and completes the mail task through the base
 * class. It then passes the numeric exit code, solutions, next objects and users, comment and
 * variable changes to the ExceptionObject held in Data.State.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    public class DurationExceptionMailTask : ExceptionMailTask,
        ISupportTerminateExceptionTask, ISupportCompleteExceptionTask, ISupportCompleteWithDecisionExceptionTask, ISupportReplanExceptionMailTask, ISupportIgnoreExceptionTask
    {
        public DurationExceptionMailTask(ServerConnection connection)
            : base(connection)
        {
        }

        public DurationExceptionMailTask(DOCsAccount account, object taskData)
            : base(account, taskData)
        {
        }

        /// <summary>
        /// Exit receives these numeric values after an int cast, so renumbering a member changes
        /// the code sent for it.
        /// </summary>
        public enum ExitCodeType
        {
            Terminate = 0,

            Complete = 1,

            Ignore = 2,

            Replan = 3
        }

        public virtual bool Complete(ExitCodeType exitCode)
        {
            // Resolves to the Guid[] overload, which supplies an empty comment; the string
            // overload below instead passes its comment with no solutions.
            return Complete(exitCode, solutions: null);
        }

        public bool Complete(ExitCodeType exitCode, string comment)
        {
            return Complete(exitCode, solutions: null, comment: comment, taskData: null, variableChanges: null, localVariableChanges: null);
        }

        public virtual bool Complete(ExitCodeType exitCode, Guid[] solutions)
        {
            return Complete(exitCode, solutions, comment: string.Empty, variableChanges: null, localVariableChanges: null);
        }

        public virtual bool Complete(ExitCodeType exitCode, Guid[] solutions, string comment,
            ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges)
        {
            return Complete(exitCode, solutions, comment, taskData: null, variableChanges: variableChanges, localVariableChanges: localVariableChanges);
        }

        public bool Complete(ExitCodeType exitCode, ProcessMailTaskData data, ProcessVariableCollection variableChanges,
            ProcessVariableCollection localVariableChanges)
        {
            // Only a replan carries new task data. Any other exit code throws with the code's
            // text, and missing data throws.
            if (exitCode != ExitCodeType.Replan)
                throw new InvalidOperationException(exitCode.EnumToString());

            if (data == null)
                throw new ArgumentNullException(nameof(data));

            return Complete(exitCode, solutions: null, comment: null, taskData: data, variableChanges: variableChanges, localVariableChanges: localVariableChanges);
        }

        public virtual bool Complete(ExitCodeType exitCode, Guid[] solutions, string comment, ProcessMailTaskData taskData,
            ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges)
        {
            ProcessReferenceObject? process = Data.Process as ProcessReferenceObject;
            ActiveActionReferenceObject? activeAction = Data.ActiveAction as ActiveActionReferenceObject;
            // Terminating needs administrator rights, checked on the active action if there is one
            // and otherwise on the process. With neither, the call returns false before anything
            // is completed.
            if (exitCode == ExitCodeType.Terminate)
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
                {
                    return false;
                }
            }

            // The mail task is completed before the exception is exited; if the base refuses, no
            // exit code is sent.
            if (!base.Complete(comment))
                return false;

            // Without an active action there is no exception object to exit, and the method
            // returns false after the base completion has already run.
            ExceptionObject? exception = activeAction != null ? Data.State as ExceptionObject : null;
            if (exception == null)
                return false;

            // Next users are forwarded only when the task data says they were set; otherwise Exit
            // receives null.
            List<NextUserInfo>? nextUsers = Data.IsSetNextUser ? Data.NextUsers : null;
            string? mailStatus = Account.Connection.GetExtendedDataString(taskData);
            User user = Account.Owner;
            CommentInfo[] commentObject = CommentInfo.Make(user, comment, true);
            // A null solutions array becomes an empty one, so Exit never receives null there.
            return exception.Exit(activeAction, (int)exitCode, solutions ?? Array.Empty<Guid>(), Data.NextObjects, nextUsers, user, commentObject, mailStatus, variableChanges, localVariableChanges);
        }

        public bool Complete()
        {
            // Completion without a decision is allowed only when the exception state does not ask
            // the user to decide; a missing state throws ArgumentNullException.
            var state = Data.GetExceptionState() ?? throw new ArgumentNullException(nameof(Data.State));

            if (state.IsUserDecides)
                throw new InvalidOperationException(state.ToString());

            return Complete(ExitCodeType.Complete);
        }

        public bool Complete(ProcessTaskDecisionData solutionData)
        {
            var state = Data.GetExceptionState() ?? throw new ArgumentNullException(nameof(Data.State));

            if (!state.IsUserDecides)
                throw new InvalidOperationException(state.ToString());

            // OnComplete is called with the decision before completing; the decision's solutions,
            // comment and variable changes are then passed on.
            OnComplete(solutionData);

            return Complete(ExitCodeType.Complete, solutionData.Solutions, solutionData.Comment, solutionData.VariableChanges, solutionData.LocalVariableChanges);
        }

        public bool Terminate(string comment = null)
        {
            return Complete(ExitCodeType.Terminate, comment);
        }

        public bool Ignore()
        {
            return Complete(ExitCodeType.Ignore);
        }
        
        public bool Replan(ProcessMailTask newMailTask, ProcessTaskDecisionData? solutionData = null)
        {
            // OnReplan turns the new task into the data carried by the Replan exit; without
            // solutionData, both variable change collections are null.
            ProcessMailTaskData data = OnReplan(newMailTask);
            return Complete(ExitCodeType.Replan, data, solutionData?.VariableChanges, solutionData?.LocalVariableChanges);
        }
    }
}

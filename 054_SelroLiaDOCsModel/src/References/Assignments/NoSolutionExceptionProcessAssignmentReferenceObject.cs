/*
 * Exception assignment offering Complete with a decision, Terminate, Retry and Replan, all routed
 * through one private Complete. That method requires an active action and completes the assignment
 * through the base, with solutions found only for the Complete exit code. It then exits the
 * ExceptionObject state with the exit code and next objects, plus next users when set. Exit also
 * receives the exit user and comment, extended data built from a replan target, and the variable
 * changes. Complete and Retry pass their decision data to OnComplete first; Terminate and Replan
 * do not.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class NoSolutionExceptionProcessAssignmentReferenceObject : ExceptionProcessAssignmentReferenceObject,
        ISupportTerminateExceptionTask, ISupportTask, ISupportCompleteWithDecisionExceptionTask, ISupportReplanExceptionProcessAssignment, ISupportRetryWithDecisionExceptionTask
    {
        internal NoSolutionExceptionProcessAssignmentReferenceObject(AssignmentReference reference)
            : base(reference)
        {
        }

        bool Complete(
            NoSolutionExceptionMailTask.ExitCodeType exitCode,
             System.Guid[] solutionGuids = null, string comment = null,
            ProcessVariableCollection variableChanges = null,
            ProcessVariableCollection localVariableChanges = null,
            ProcessAssignmentReferenceObject replanAssignment = null)
        {
            // Checked before base completion runs, so a missing active action returns false before
            // anything else is called.
            var activeAction = Data.ActiveAction;

            if (activeAction == null)
                return false;

            // FindSolutions runs only for Complete. For example, Retry gives null solutions to the
            // base completion and an empty guid array to Exit.
            List<BranchObject> solutions = exitCode == NoSolutionExceptionMailTask.ExitCodeType.Complete ? FindSolutions(activeAction, solutionGuids) : null;

            if (!base.Complete(activeAction, solutions, comment, null))
                return false;

            var stateData = Data.State as ExceptionObject;

            if (stateData == null)
                return false;


            // Next users are forwarded only when Data marks them as set; otherwise Exit receives
            // null.
            var nextUsers = Data.IsSetNextUser ? Data.NextUsers : null;

            // Built from replanAssignment, which is non-null only on the Replan path.
            var extendedData = replanAssignment.GetExtendedDataString();

            var exitUser = Reference.Connection.ClientView.GetUser();
            // A role user found through IsCurrentUserHasRoleByCredentials replaces the
            // connection's user as exit user and comment author.
            if( IsCurrentUserHasRoleByCredentials( out var roleUser ) )
                exitUser = roleUser;
            var commentInfo = CommentInfo.Make( exitUser, comment );
            return stateData.Exit( activeAction, (int)exitCode, solutionGuids ?? System.Array.Empty<System.Guid>(), Data.NextObjects, nextUsers, exitUser, commentInfo, extendedData, variableChanges, localVariableChanges );
        }

        public bool Complete(ProcessTaskDecisionData solutionData)
        {
            OnComplete(solutionData);

            return Complete(NoSolutionExceptionMailTask.ExitCodeType.Complete, solutionData.Solutions, solutionData.Comment, solutionData.VariableChanges, solutionData.LocalVariableChanges);
        }

        public bool Terminate( string comment = null)
        {
            return Complete(NoSolutionExceptionMailTask.ExitCodeType.Terminate, comment: comment);
        }

        public bool Retry(ProcessTaskDecisionData solutionData)
        {
            OnComplete(solutionData);

            // Retry keeps the comment and variable changes but sends no solution guids.
            return Complete(NoSolutionExceptionMailTask.ExitCodeType.Retry, null, solutionData.Comment, solutionData.VariableChanges, solutionData.LocalVariableChanges);
        }

        public bool Replan(ProcessAssignmentReferenceObject newAssignment, ProcessTaskDecisionData solutionData = null )
        {
            if( newAssignment == null )
                throw new System.ArgumentNullException( nameof( newAssignment ) );

            // Replan sends no solution guids or comment; only the variable changes of the optional
            // decision data reach Exit.
            return Complete( NoSolutionExceptionMailTask.ExitCodeType.Replan, null, null, solutionData?.VariableChanges, solutionData?.LocalVariableChanges, newAssignment );
        }
    }
}

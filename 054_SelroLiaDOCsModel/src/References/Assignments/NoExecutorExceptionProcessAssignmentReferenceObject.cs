/*
 * Exception assignment offering Complete with a decision, Terminate and Replan. Each public action
 * runs the private Complete. That method needs an active action and completes the assignment
 * through the base with the matching solutions and comment. It then exits the ExceptionObject
 * state with the exit code, next objects, next users, comment author and any variable changes.
 * Only Complete passes decision data to OnComplete first, and only Replan hands a new assignment
 * to Exit as extended data.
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
    public class NoExecutorExceptionProcessAssignmentReferenceObject : ExceptionProcessAssignmentReferenceObject,
        ISupportTerminateExceptionTask, ISupportTask, ISupportCompleteWithDecisionExceptionTask, ISupportReplanExceptionProcessAssignment
    {
        internal NoExecutorExceptionProcessAssignmentReferenceObject(AssignmentReference reference)
            : base(reference)
        {
        }

        bool Complete(
            NoExecutorExceptionMailTask.ExitCodeType exitCode,
            System.Guid[] solutionGuids = null, string comment = null,
            ProcessVariableCollection variableChanges = null,
            ProcessVariableCollection localVariableChanges = null,
            ProcessAssignmentReferenceObject replanAssignment = null)
        {
            // The active action is checked before base completion runs, so a missing one returns
            // false before anything else is called.
            var activeAction = Data.ActiveAction;

            if (activeAction == null)
                return false;

            // Solution branches are looked up only for the Complete exit code; Terminate and
            // Replan pass null.
            List<BranchObject> solutions = exitCode == NoExecutorExceptionMailTask.ExitCodeType.Complete ? FindSolutions(activeAction, solutionGuids) : null;

            if (!base.Complete(activeAction, solutions, comment, null))
                return false;

            var stateData = Data.State as ExceptionObject;

            if(stateData == null)
                return false;

            // Next users are forwarded only when Data marks them as set; otherwise Exit receives
            // null.
            var nextUsers = Data.IsSetNextUser ? Data.NextUsers : null;
            // Built from replanAssignment, which is non-null only on the Replan path.
            var extendedData = replanAssignment.GetExtendedDataString();

            var exitUser = Reference.Connection.ClientView.GetUser();
            // When IsCurrentUserHasRoleByCredentials yields a role user, that user is recorded as
            // the exit user and comment author instead of the connection's user.
            if( IsCurrentUserHasRoleByCredentials( out var roleUser ) )
                exitUser = roleUser;
            var commentInfo = CommentInfo.Make( exitUser, comment );
            return stateData.Exit( activeAction, (int)exitCode, solutionGuids ?? System.Array.Empty<System.Guid>(), Data.NextObjects, nextUsers, exitUser, commentInfo, extendedData, variableChanges, localVariableChanges );
        }

        public bool Complete( ProcessTaskDecisionData solutionData )
        {
             OnComplete( solutionData );

            return Complete( NoExecutorExceptionMailTask.ExitCodeType.Complete, solutionData.Solutions, solutionData.Comment, solutionData.VariableChanges, solutionData.LocalVariableChanges );
        }

        public bool Terminate( string comment = null )
        {
            return Complete( NoExecutorExceptionMailTask.ExitCodeType.Terminate, comment: comment );
        }

        public bool Replan(ProcessAssignmentReferenceObject newAssignment, ProcessTaskDecisionData solutionData = null )
        {
            if( newAssignment == null )
                throw new System.ArgumentNullException( nameof( newAssignment ) );

            // Replan sends no solution guids or comment; only the variable changes of the optional
            // decision data are used.
            return Complete( NoExecutorExceptionMailTask.ExitCodeType.Replan, null, null, solutionData?.VariableChanges, solutionData?.LocalVariableChanges, newAssignment );
        }
    }
}

/*
 * Exception assignment that can be terminated, retried or ignored. All three public actions feed
 * one private Complete. It completes the assignment with the comment, then exits the
 * ExceptionObject state held in Data with the matching exit code. Retry and Ignore first pass
 * their decision data to OnComplete; Terminate does not. Ignore forwards the chosen solution
 * guids, while Retry and Terminate send none.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class NativeExceptionProcessAssignmentReferenceObject : ExceptionProcessAssignmentReferenceObject,
            ISupportTerminateExceptionTask, ISupportTask, ISupportRetryWithDecisionExceptionTask, ISupportIgnoreWithDecisionExceptionTask
    {
        internal NativeExceptionProcessAssignmentReferenceObject( AssignmentReference reference )
            : base( reference )
        {
        }

        /// <summary>
        /// Returns false without exiting when base completion fails, when there is no active
        /// action, or when the state is not an ExceptionObject. Null solution guids become an empty
        /// array before Exit.
        /// </summary>
        bool Complete(
            ExceptionObject.ExitCodes exitCode,
            System.Guid[] solutionGuids = null,
            List<ObjectInfo> nextObjects = null, string comment = null,
            ProcessVariableCollection variableChanges = null,
            ProcessVariableCollection localVariableChanges = null )
        {
            if( !base.Complete( comment, null ) )
                return false;

            var activeAction = Data.ActiveAction;
            if( activeAction == null || !( Data.State is ExceptionObject stateData ) )
                return false;

            var exitUser = Reference.Connection.ClientView.GetUser();
            // When IsCurrentUserHasRoleByCredentials yields a role user, that user replaces the
            // connection's user as the exit user and as the comment author.
            if( IsCurrentUserHasRoleByCredentials( out var roleUser ) )
                exitUser = roleUser;
            var commentInfo = CommentInfo.Make( exitUser, comment );
            return stateData.Exit( activeAction, (int)exitCode, solutionGuids ?? System.Array.Empty<System.Guid>(), nextObjects, null, exitUser, commentInfo, extendedData: null, variableChanges: variableChanges, localVariableChanges: localVariableChanges );
        }

        public bool Terminate( string comment = null )
        {
            return Complete( ExceptionObject.ExitCodes.Abort, comment: comment );
        }

        public bool Retry( ProcessTaskDecisionData solutionData )
        {
            OnComplete( solutionData );

            // Objects is copied into a list, or passed as null when absent. No solution guids are
            // sent, so Exit receives an empty array.
            return Complete( ExceptionObject.ExitCodes.Retry, nextObjects: solutionData.Objects?.ToList(), comment: solutionData.Comment,
                variableChanges: solutionData.VariableChanges, localVariableChanges: solutionData.LocalVariableChanges );
        }

        public bool Ignore( ProcessTaskDecisionData solutionData )
        {
            OnComplete( solutionData );

            return Complete( ExceptionObject.ExitCodes.Ignore, solutionData.Solutions, nextObjects: solutionData.Objects?.ToList(), comment: solutionData.Comment,
                variableChanges: solutionData.VariableChanges, localVariableChanges: solutionData.LocalVariableChanges );
        }
    }
}

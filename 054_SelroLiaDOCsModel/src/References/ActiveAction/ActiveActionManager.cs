/*
 * Extension helpers for active actions: saving typed action data with change mode opened on
 * demand, deleting an action under a per-process lock, carrying runtime task and executor data
 * between action data objects, rendering stored task comments as HTML, and resolving the exception
 * handler for exception data. Each method stands alone. None of them keeps state of its own; the
 * only shared coordination is the lock object from ProcessStateLocker in TryDelete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.ActiveAction
{
    internal static class ActiveActionManager
    {
        /// <summary>
        /// The object enters change mode only if it is not already changing. The flag passed on
        /// tells SaveDataImplementation whether this call opened that change mode.
        /// TryActualBeginChanges takes the object by ref and so can replace it, but here the
        /// replacement stays local to this method.
        /// </summary>
        public static bool TrySaveData<T>(
            this ActiveActionReferenceObject activeAction,
            T data )
            where T : ActiveActionData
        {
            bool selfBeginChanges = !activeAction.Changing;
            if ( selfBeginChanges && !ReferenceObjectExtensions.TryActualBeginChanges( ref activeAction ) )
                return false;

            return activeAction.SaveDataImplementation( data, selfBeginChanges );
        }

        /// <summary>
        /// Same steps as TrySaveData, but the action is passed by ref. Any object that
        /// TryActualBeginChanges swaps in is therefore handed back to the caller's variable.
        /// Returns false when change mode cannot be opened.
        /// </summary>
        public static bool SaveData<T>(
            ref ActiveActionReferenceObject activeAction,
            T data )
            where T : ActiveActionData
        {
            bool selfBeginChanges = !activeAction.Changing;
            if ( selfBeginChanges && !ReferenceObjectExtensions.TryActualBeginChanges( ref activeAction ) )
                return false;

            return activeAction.SaveDataImplementation( data, selfBeginChanges );
        }

        public static void TryDelete( this ActiveActionReferenceObject activeAction, Guid processGuid )
        {
            // The lock is keyed by the process Guid and the action, so the reload, the deleted
            // check and the delete run as one step against other users of the same lock object.
            lock ( ProcessStateLocker.GetLockObject( processGuid, activeAction ) )
            {
                // A stale copy is reloaded by Id. The lookup can return null once the record is
                // gone.
                if ( !activeAction.IsActualVersion )
                    activeAction = activeAction.Reference.Find( activeAction.Id );

                if ( activeAction == null || activeAction.IsDeleted )
                    return;

                try
                {
                    activeAction.Delete();
                }
                catch ( ObjectLockErrorException )
                {
                }
            }
        }

        #region Runtime Data

        public static void SetRuntimeData( this ActiveActionData data, int taskId, IReadOnlyCollection<User> executors )
        {
            data.RuntimeTask = taskId;
            // Only executor Guids are kept, in a new list. A null collection throws inside Select.
            data.RuntimeExecutors = executors.Select(e => e.Guid).ToList();
        }

        public static void CopyRuntimeData( this ActiveActionData data, ActiveActionData parentData )
        {
            // With no parent data, the current runtime values stay as they are.
            if ( parentData == null )
                return;

            data.RuntimeTask = parentData.RuntimeTask;
            data.RuntimeExecutors = parentData.RuntimeExecutors;
        }

        #endregion

        #region HTML comments

        public static void BuildHtmlComments( this ActiveActionReferenceObject activeAction, StringBuilder builder )
        {
            if ( activeAction == null )
                return;

            TaskComment[] comments = activeAction.GetData().Comments;
            // With no comments, nothing is appended, not even the header.
            if ( comments.Length == 0 )
                return;

            builder.Append( "<b>" ).Append( SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.Comment ).Append( ":</b>" );
            foreach ( TaskComment currentComment in comments )
            {
                builder.Append( "<br/>" ).Append( WebUtility.HtmlEncode( currentComment.User?.ToString() ) );
                // DateTime.MinValue is treated as "no date", so the bracketed local time is left
                // out.
                if ( currentComment.CreationDate != DateTime.MinValue )
                    builder.Append( " (" ).Append( currentComment.CreationDate.ToLocalTime() ).Append( ')' );

                // Text is HTML-encoded before line breaks become tags, so the inserted tags stay
                // markup. Environment.NewLine is replaced first so that "\r\n" becomes one break;
                // replacing "\n" first would leave a stray "\r".
                string text = WebUtility.HtmlEncode( currentComment.Text ).Replace( Environment.NewLine, "<br/>" ).Replace( "\n", "<br/>" );
                builder.Append( ":<br/>" ).Append( text ).Append( "<br/>" );
            }
        }

        #endregion

        public static ExceptionHandler GetHandler( this ActiveActionExceptionData data )
        {
            ExceptionHandler handler = null;

            Type exceptionType = null;
            if ( data.Exception != null )
            {
                // Looks up the stored type name without throwing and ignoring case. An unknown
                // name gives null.
                exceptionType = Type.GetType( data.Exception.ExceptionType, false, true );
            }

            if ( exceptionType != null )
            {
                handler = ExceptionManager.GetExceptionHandler( exceptionType );
            }

            // NativeExceptionHandler is the fallback when there is no exception, the type is not
            // resolved, or the exception manager returns no handler.
            return handler ?? new NativeExceptionHandler();
        }
    }
}

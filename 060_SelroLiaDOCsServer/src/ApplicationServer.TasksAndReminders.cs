/*
 * Handles task status changes, unread task counts, per-user reminders and mail file download and
 * upload for a client session. Each public method opens a database session that is tagged with the
 * client view id, the method name and the arguments, builds a gateway over that session's
 * database, and makes a single gateway call. The mail and task methods report failures in an Error
 * field on the returned result object. CancelTasks and the reminder methods report failures by
 * throwing service faults instead. The two file methods call Connect with the message parameters
 * before any session is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Server.DatabaseObjects;
using SelroLia.DOCs.Server.Mail;

namespace SelroLia.DOCs.Server
{
    internal partial class ApplicationServer
        : IApplicationServer,
        ILoggingData,
        IDisposable,
        IMailServer,
        IMailFileServer
    {
        /// <summary>
        /// Holds a watcher id together with its watch key and watcher item as one record. All three
        /// fields are public and mutable, with no constructor or checks.
        /// </summary>
        private class Subscription
        {
            public int WatcherId;
            public WatchKey Key;
            public WatcherItem Item;
        }

        #region IMailServer

        /// <summary>
        /// Returns the unread task count for the given user in Value. On failure, Value keeps the
        /// result object's initial value and Error describes the problem, so callers must check
        /// Error before trusting Value.
        /// </summary>
        public Int32RequestResult GetUnreadTaskCount(int userId)
        {
            Int32RequestResult result = new Int32RequestResult();

            // The session is built outside the try block, so an exception from its constructor is
            // not turned into result.Error and reaches the caller. Leaving the using block
            // disposes the session after any catch handler has filled result.Error.
            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(SessionData.ClientViewId, "GetUnreadTaskCount"))
            {
                try
                {
                    var tasksGateway = new TasksGateway(session.Database, SessionData);
                    result.Value = tasksGateway.GetUnreadTaskCount(userId);
                }
                catch (QueryExecuteException exception)
                {
                    // A query failure carries the query text, the database message and the
                    // database error type, and all three go into the error. Any other exception is
                    // reported through the generic overload below. The specific catch has to come
                    // before the catch for Exception, otherwise the general handler would receive
                    // every failure.
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Accepts a task on behalf of the task user and returns the gateway's new status in Value.
        /// The cancelOther flag and the notification message are handed unchanged to
        /// TasksGateway.Accept. The session is given taskUserId, acceptDate, cancelOther and
        /// notification. ownerId is passed only to the gateway.
        /// </summary>
        public ChangeTaskStatusRequestResult AcceptTask(
            int taskUserId,
            int ownerId,
            DateTime acceptDate,
            bool cancelOther,
            MailMessage notification)
        {
            ChangeTaskStatusRequestResult result = new ChangeTaskStatusRequestResult();

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(
                SessionData.ClientViewId,
                "AcceptTask",
                taskUserId,
                acceptDate,
                cancelOther,
                notification))
            {
                try
                {
                    var tasksGateway = new TasksGateway(session.Database, SessionData);
                    result.Value = tasksGateway.Accept(taskUserId, ownerId, acceptDate, cancelOther, notification);
                }
                catch(TasksGateway.TaskNotExistException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectNotFound);
                }
                catch (TasksGateway.TaskNotSentException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectStatusNotActual);
                }
                catch (TasksGateway.UserIsNotExecutorException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.OperationDeny);
                }
                catch (QueryExecuteException exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Rejects a task with a comment and returns the gateway's result in Value. Errors are
        /// mapped the same way as in AcceptTask, so a non-executor gets OperationDeny.
        /// </summary>
        public ChangeTaskStatusRequestResult RejectTask(
             int taskUserId, 
             int ownerId, 
             string comment, 
             MailMessage notification)
        {
            ChangeTaskStatusRequestResult result = new ChangeTaskStatusRequestResult();

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(
                SessionData.ClientViewId,
                "RejectTask",
                taskUserId,
                comment,
                notification))
            {
                try
                {
                    var tasksGateway = new TasksGateway(session.Database, SessionData);
                    // The gateway checks existence, sent state and executor rights and signals
                    // each with its own exception type. This method only translates those
                    // exceptions and does not check anything itself.
                    result.Value = tasksGateway.Reject(taskUserId, ownerId, comment, notification);
                }
                catch (TasksGateway.TaskNotExistException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectNotFound);
                }
                catch (TasksGateway.TaskNotSentException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectStatusNotActual);
                }
                catch (TasksGateway.UserIsNotExecutorException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.OperationDeny);
                }
                catch (QueryExecuteException exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Marks a task complete with a comment, a completion date and an extended data string. All
        /// of them are passed unchanged to TasksGateway.Complete. Error mapping matches AcceptTask.
        /// </summary>
        public ChangeTaskStatusRequestResult CompleteTask(
            int taskUserId, 
            int ownerId, 
            string comment, 
            DateTime completeDate, 
            string extendedData, 
            MailMessage notification)
        {
            ChangeTaskStatusRequestResult result = new ChangeTaskStatusRequestResult();

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(
                SessionData.ClientViewId,
                "CompleteTask",
                taskUserId,
                comment,
                completeDate,
                extendedData,
                notification))
            {
                try
                {
                    var tasksGateway = new TasksGateway(session.Database, SessionData);
                    // extendedData is forwarded as an opaque string. It is not parsed or validated
                    // at this level.
                    result.Value = tasksGateway.Complete(taskUserId, ownerId, comment, completeDate, extendedData, notification);
                }
                catch (TasksGateway.TaskNotExistException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectNotFound);
                }
                catch (TasksGateway.TaskNotSentException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectStatusNotActual);
                }
                catch (TasksGateway.UserIsNotExecutorException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.OperationDeny);
                }
                catch (QueryExecuteException exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Cancels a task. Unlike the executor operations, this path is guarded by the sender
        /// check: the gateway throws UserIsNotSenderException, and that is reported as
        /// UserIsNotSender rather than OperationDeny.
        /// </summary>
        public ChangeTaskStatusRequestResult CancelTask(
            int taskUserId,
            int ownerId,
            string comment,
            MailMessage notification)
        {
            ChangeTaskStatusRequestResult result = new ChangeTaskStatusRequestResult();

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(
                SessionData.ClientViewId,
                "CancelTask",
                taskUserId,
                comment,
                notification))
            {
                try
                {
                    var tasksGateway = new TasksGateway(session.Database, SessionData);
                    result.Value = tasksGateway.Cancel(taskUserId, ownerId, comment, notification);
                }
                catch (TasksGateway.TaskNotExistException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectNotFound);
                }
                catch (TasksGateway.TaskNotSentException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectStatusNotActual);
                }
                catch (TasksGateway.UserIsNotSenderException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.UserIsNotSender);
                }
                catch (QueryExecuteException exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Suspends a task for its executor and returns the gateway's status in Value. The session
        /// receives only taskUserId and notification as logged arguments.
        /// </summary>
        public ChangeTaskStatusRequestResult SuspendTask(int taskUserId, int ownerId, MailMessage notification)
        {
            ChangeTaskStatusRequestResult result = new ChangeTaskStatusRequestResult();

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(
                SessionData.ClientViewId,
                "SuspendTask",
                taskUserId,
                notification))
            {
                try
                {
                    var tasksGateway = new TasksGateway(session.Database, SessionData);
                    // The notification message goes to the gateway together with the status
                    // change. Nothing in this method builds or sends it.
                    result.Value = tasksGateway.Suspend(taskUserId, ownerId, notification);
                }
                catch (TasksGateway.TaskNotExistException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectNotFound);
                }
                catch (TasksGateway.TaskNotSentException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectStatusNotActual);
                }
                catch (TasksGateway.UserIsNotExecutorException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.OperationDeny);
                }
                catch (QueryExecuteException exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Restores a task after suspension by way of TasksGateway.Restore. Error mapping matches
        /// SuspendTask, so a non-executor gets OperationDeny.
        /// </summary>
        public ChangeTaskStatusRequestResult RestoreTask(int taskUserId, int ownerId, MailMessage notification)
        {
            ChangeTaskStatusRequestResult result = new ChangeTaskStatusRequestResult();

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(
                SessionData.ClientViewId,
                "RestoreTask",
                taskUserId,
                notification))
            {
                try
                {
                    var tasksGateway = new TasksGateway(session.Database, SessionData);
                    result.Value = tasksGateway.Restore(taskUserId, ownerId, notification);
                }
                catch (TasksGateway.TaskNotExistException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectNotFound);
                }
                catch (TasksGateway.TaskNotSentException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectStatusNotActual);
                }
                catch (TasksGateway.UserIsNotExecutorException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.OperationDeny);
                }
                catch (QueryExecuteException exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Updates how far a task has progressed. percentComplete is forwarded exactly as received,
        /// so a value such as 150 or -5 is passed straight to UpdatePercentComplete without any
        /// range check here.
        /// </summary>
        public ChangeTaskStatusRequestResult UpdateTaskPercentComplete(int taskUserId, int ownerId, int percentComplete, MailMessage notification)
        {
            ChangeTaskStatusRequestResult result = new ChangeTaskStatusRequestResult();

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(
                SessionData.ClientViewId,
                "UpdateTaskPercentComplete",
                taskUserId,
                percentComplete,
                notification))
            {
                try
                {
                    var tasksGateway = new TasksGateway(session.Database, SessionData);
                    result.Value = tasksGateway.UpdatePercentComplete(taskUserId, ownerId, percentComplete, notification);
                }
                catch (TasksGateway.TaskNotExistException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectNotFound);
                }
                catch (TasksGateway.TaskNotSentException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.ObjectStatusNotActual);
                }
                catch (TasksGateway.UserIsNotExecutorException)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.OperationDeny);
                }
                catch (QueryExecuteException exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    result.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Cancels every task selected by the reader settings in one gateway call and returns
        /// nothing. Unlike the single-task methods, the session is created inside the try block, so
        /// failures while opening it are also reported as faults.
        /// </summary>
        public void CancelTasks(TaskReaderSettings settings)
        {
            try
            {
                using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(SessionData.ClientViewId, "CancelTasks", settings))
                {
                    TasksGateway gateway = new TasksGateway(session.Database, SessionData);
                    gateway.CancelTasks(settings);
                }
            }
            catch (System.ServiceModel.FaultException faultException)
            {
                Fault.LogError(faultException);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ApplicationServer_CancelTasks, exception);
            }
        }

        /// <summary>
        /// Saves a reminder for the current session user and returns the integer produced by
        /// RemindersGateway.SaveReminder. The user id comes from SessionData rather than from the
        /// request, so a caller cannot save a reminder for another user through this method. This
        /// method uses the plain DatabaseClientMethodSession, not the mail variant.
        /// </summary>
        public int SaveReminder(ReminderData data)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SaveReminder", data))
                {
                    RemindersGateway gateway = new RemindersGateway(session.Database, SessionData);
                    // Returning from inside the using block still disposes the session, after the
                    // gateway call has produced its value.
                    return gateway.SaveReminder(SessionData.UserId, data);
                }
            }
            catch (System.ServiceModel.FaultException faultException)
            {
                Fault.LogError(faultException);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ApplicationServer_SaveReminder, exception);
            }
        }

        /// <summary>
        /// Deletes the reminder with the given id, scoped to SessionData.UserId. The method returns
        /// the gateway's boolean result unchanged. Errors follow the fault pattern used by
        /// SaveReminder, with the DeleteReminder internal error code.
        /// </summary>
        public bool DeleteReminder(int id)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteReminder", id))
                {
                    RemindersGateway gateway = new RemindersGateway(session.Database, SessionData);
                    return gateway.DeleteReminder(SessionData.UserId, id);
                }
            }
            catch (System.ServiceModel.FaultException faultException)
            {
                Fault.LogError(faultException);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ApplicationServer_DeleteReminder, exception);
            }
        }

        /// <summary>
        /// Returns the reminder list for the session user exactly as the gateway builds it. The
        /// request takes no arguments, so the session is tagged with the method name only.
        /// </summary>
        public List<ReminderData> GetReminders()
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetReminders"))
                {
                    RemindersGateway gateway = new RemindersGateway(session.Database, SessionData);
                    return gateway.GetRemindersForUser(SessionData.UserId);
                }
            }
            catch (System.ServiceModel.FaultException faultException)
            {
                Fault.LogError(faultException);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ApplicationServer_GetReminders, exception);
            }
        }

        /// <summary>
        /// Looks up the session user's reminder attached to a reference object, identified by the
        /// reference id and the object id. Both ids are also given to the session. Whatever the
        /// gateway returns, including an absent result, is passed back without checks.
        /// </summary>
        public ReferenceObjectReminderData GetReminderForReferenceObject(int referenceID, int objectID)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetReminderForReferenceObject", referenceID, objectID))
                {
                    RemindersGateway gateway = new RemindersGateway(session.Database, SessionData);
                    return gateway.GetReminderForReferenceObject(SessionData.UserId, referenceID, objectID);
                }
            }
            catch (System.ServiceModel.FaultException faultException)
            {
                Fault.LogError(faultException);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ApplicationServer_GetReminderForReferenceObject, exception);
            }
        }

        /// <summary>
        /// Looks up the session user's reminder for one mail item. The gateway's result is returned
        /// as is, and errors are wrapped with the GetReminderForMailItem internal error code.
        /// </summary>
        public MailItemReminderData GetReminderForMailItem(int mailID)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetReminderForMailItem", mailID))
                {
                    RemindersGateway gateway = new RemindersGateway(session.Database, SessionData);
                    return gateway.GetReminderForMailItem(SessionData.UserId, mailID);
                }
            }
            catch (System.ServiceModel.FaultException faultException)
            {
                Fault.LogError(faultException);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ApplicationServer_GetReminderForMailItem, exception);
            }
        }

        /// <summary>
        /// Streams a stored mail file back to the client. Connect runs first with the message
        /// parameters, outside any try block, so a failure there propagates instead of being placed
        /// in resultMessage.Error.
        /// </summary>
        public DownloadFileResultMessage DownloadFile(DownloadFileMessage message)
        {
            DownloadFileResultMessage resultMessage = new DownloadFileResultMessage();

            Connect(message.Parameters);

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(SessionData.ClientViewId, "DownloadFile", message))
            {
                try
                {
                    var gateway = new MailGateway(session.Database, SessionData);
                    // The gateway returns the file bytes, and the meaning of the second argument
                    // is defined inside MailGateway.GetFile.
                    byte[] file = gateway.GetFile(message.FileId, true);
                    // When no bytes come back, an empty array is used so that Stream is still a
                    // valid, readable zero-length MemoryStream. CantGetFile is set as the error.
                    // If an exception is caught instead, Stream is left unassigned.
                    if (file == null)
                    {
                        file = new byte[0];
                        resultMessage.Error = RequestResultErrorBuilder.Build(RequestErrorCode.CantGetFile);
                    }
                    resultMessage.Stream = new MemoryStream(file);
                }
                catch (QueryExecuteException exception)
                {
                    resultMessage.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    resultMessage.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }

            return resultMessage;
        }

        /// <summary>
        /// Receives an uploaded attachment stream and registers it under the message's Guid. As in
        /// DownloadFile, Connect runs before the session and outside the try block.
        /// </summary>
        public UploadFileResultMessage UploadFile(FileUploadMessage message)
        {
            UploadFileResultMessage resultMessage = new UploadFileResultMessage();

            Connect(message.Parameters);

            using (MailDatabaseClientMethodSession session = new MailDatabaseClientMethodSession(SessionData.ClientViewId, "UploadFile", message))
            {
                try
                {
                    MessagesGateway gateway = new MessagesGateway(session.Database, SessionData);
                    // Success leaves resultMessage.Error unset and nothing else is filled in. The
                    // caller learns the outcome only from Error, and later uses the same Guid to
                    // refer to the registered file.
                    gateway.RegisterAttachmentFile(message.Guid, message.Stream);
                }
                catch (QueryExecuteException exception)
                {
                    resultMessage.Error = RequestResultErrorBuilder.Build(session.Method, exception.Query, exception.ErrorMessage, exception.DatabaseErrorType);
                }
                catch (Exception exception)
                {
                    resultMessage.Error = RequestResultErrorBuilder.Build(session.Method, exception);
                }
            }

            return resultMessage;
        }

        #endregion
    }
}

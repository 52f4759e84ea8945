/*
 * Builds, fills and sends process mail tasks, and keeps a task's object attachments in step with a
 * list of objects. Replan tasks come either from an exception task's stored data or from an active
 * action plus a state. CreateReplanTask picks the task class from the state's type, and
 * SetParameters fills in the subject, body, dates, process data, attachments, sender and
 * executors. SetSubjectAndBody gets per-state parameter ids from GetSubjectAndBodyStateGuids, and
 * GetSubjectAndBody falls back to macro methods when those parameters are unchanged. SendTask
 * raises a before-creating event whose handlers may alter variables and objects, resyncs the
 * attachments and then sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Objects;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Processes.Mail.Extensions
{
    public static class ProcessMailTaskExtensions
    {
        #region публичные методы

        /// <summary>
        /// Matches the task's ProcessObjectAttachment items to objectInfos by ObjectGuid.
        /// Attachments with no matching info are removed, and matching ones take the info's
        /// IsEngaged flag. An info that has a loaded ReferenceObject and no existing attachment is
        /// added. When syncMailTask is false the attachments are left as they are and only
        /// Data.NextObjects is replaced. A null list counts as empty, so with syncMailTask true it
        /// removes every object attachment. The task is saved only when save is true.
        /// </summary>
        public static void SyncAttachments(this ProcessMailTask mailTask, IEnumerable<ObjectInfo> objectInfos, bool syncMailTask = true, bool save = false)
        {
            if (mailTask == null)
            {
                throw new ArgumentNullException("mailTask");
            }

            if (objectInfos == null)
            {
                objectInfos = Array.Empty<ObjectInfo>();
            }

            if (syncMailTask)
            {
                // The snapshot lets attachments be removed from Attachments inside the loop
                // without changing the sequence being enumerated, and the add step below checks
                // against it.
                var attachments = mailTask.Attachments
                    .OfType<ProcessObjectAttachment>()
                    .ToArray();

                foreach (var attachment in attachments)
                {
                    // Null infos are skipped, and if several infos share a guid the first one
                    // decides.
                    var oi = objectInfos.FirstOrDefault(oi_ => oi_ != null && oi_.ObjectGuid == attachment.ObjectGuid);
                    if (oi == null)
                    {
                        mailTask.Attachments.Remove(attachment);
                        continue;
                    }

                    if (attachment.IsEngaged != oi.IsEngaged)
                    {
                        attachment.IsEngaged = oi.IsEngaged;
                    }
                }

                // The storage comes from the process reference when the task data has a process,
                // and is null otherwise. RefreshData runs before the add loop because that loop
                // relies on each info's ReferenceObject.
                var storage = mailTask.Data?.Process?.Reference.Storage;
                ObjectInfo.RefreshData(objectInfos, mailTask.Account.Connection, false, storage);

                foreach (var objectInfo in objectInfos)
                {
                    if (objectInfo?.ReferenceObject == null)
                    {
                        continue;
                    }

                    // An info whose guid was already attached before the sync only had its flag
                    // updated above, so it is not added a second time.
                    if (!attachments.Any(a => a.ObjectGuid == objectInfo.ObjectGuid))
                    {
                        mailTask.Attachments.Add(new ProcessObjectAttachment(objectInfo.ReferenceObject, objectInfo.IsEngaged));
                    }
                }
            }

            // NextObjects keeps every non-null info, including ones skipped above for lacking a
            // reference object. Data must be non-null here.
            mailTask.Data.NextObjects = objectInfos.Where(oi => oi != null).ToList();

            if (save)
            {
                mailTask.Save();
            }
        }

        /// <summary>
        /// Applies the same remove and update rules against a list of attachments, but new ones are
        /// added as clones, so the caller's instances never become part of the task. It does not
        /// refresh anything and does not save. NextObjects is rebuilt from the given attachments
        /// through ObjectInfo.Create, and null results are dropped.
        /// </summary>
        public static void SyncAttachments(this ProcessMailTask mailTask, IEnumerable<ProcessObjectAttachment> attachments)
        {
            if (mailTask == null)
            {
                throw new ArgumentNullException("mailTask");
            }

            if (attachments == null)
            {
                attachments = Array.Empty<ProcessObjectAttachment>();
            }

            var currentAttachments = mailTask.Attachments
                .OfType<ProcessObjectAttachment>()
                .ToArray();

            foreach (var currentAttachment in currentAttachments)
            {
                var attachment = attachments.FirstOrDefault(a => a != null && a.ObjectGuid == currentAttachment.ObjectGuid);
                if (attachment == null)
                {
                    mailTask.Attachments.Remove(currentAttachment);
                    continue;
                }

                if (currentAttachment.IsEngaged != attachment.IsEngaged)
                {
                    currentAttachment.IsEngaged = attachment.IsEngaged;
                }
            }

            foreach (var attachment in attachments)
            {
                if (attachment == null)
                {
                    continue;
                }

                if (!currentAttachments.Any(a => a.ObjectGuid == attachment.ObjectGuid))
                {
                    mailTask.Attachments.Add(attachment.Clone());
                }
            }

            mailTask.Data.NextObjects = attachments
                .Select(ObjectInfo.Create)
                .Where(oi => oi != null)
                .ToList();
        }

        /// <summary>
        /// Returns null when TaskManager cannot recover the context, state and active action from
        /// the exception task's data. Otherwise the new task is sent on behalf of the exception
        /// task's account owner.
        /// </summary>
        public static ProcessMailTask GenerateReplanTask(ExceptionMailTask mailTask)
        {
            if (mailTask == null)
            {
                throw new ArgumentNullException("mailTask");
            }

            if (TaskManager.TryProcessReplanTaskData(mailTask.Data, out EventContext context, out StateContextData data, out StateObject state, out ActiveActionReferenceObject activeAction))
            {
                var owner = mailTask.Account.Owner;
                return CreateReplanTask(context, activeAction, data, state, owner);
            }

            return null;
        }

        /// <summary>
        /// Builds a fresh StateContextData and EventContext from the given action and state. The
        /// sender is the user returned by the connection's client view.
        /// </summary>
        public static ProcessMailTask GenerateReplanTask(ActiveActionReferenceObject activeAction, StateObject state)
        {
            if (activeAction == null)
            {
                throw new ArgumentNullException("activeAction");
            }

            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            var owner = activeAction.Reference.Connection.ClientView.GetUser();
            var data = new StateContextData(state, activeAction);
            var context = new EventContext(state, data);

            return CreateReplanTask(context, activeAction, data, state, owner);
        }

        #endregion

        #region служебные методы

        /// <summary>
        /// Executors are resolved before the type check. A WorkObject state gives a WorkMailTask,
        /// an AgreementObject an AgreementMailTask, a ClientSideMacrosObject a MacroMailTask and a
        /// ProcessInitiationObject a RunSubprocessMailTask. Any other state returns null without
        /// creating a task. It passes clearComments: false on to the body builder, whereas
        /// SetParameters defaults to true.
        /// </summary>
        private static ProcessMailTask CreateReplanTask(EventContext context, ActiveActionReferenceObject activeAction, StateContextData contextData, StateObject state, User owner)
        {
            var activeActionData = activeAction.GetData();
            var executors = TaskManager.GetExecutors(context, activeAction, state, activeActionData);

            var connection = context.Connection;
            ProcessMailTask mailTask;
            if (state is WorkObject)
            {
                mailTask = new WorkMailTask(connection);
            }
            else if (state is AgreementObject)
            {
                mailTask = new AgreementMailTask(connection);
            }
            else if (state is ClientSideMacrosObject)
            {
                mailTask = new MacroMailTask(connection);
            }
            else if (state is ProcessInitiationObject)
            {
                mailTask = new RunSubprocessMailTask(connection);
            }
            else
            {
                return null;
            }

            SetParameters(mailTask, context, contextData, activeActionData, owner, executors, clearComments: false);

            return mailTask;
        }

        #endregion

        #region методы, для внутреннего применения

        /// <summary>
        /// Возвращает тему и тело почтового задания из параметров объекта или, если они не изменены, из методов макроса.
        /// </summary>
        /// <param name="context">Данные процесса</param>
        /// <param name="ownerObject">Объект, из которого читаются параметры</param>
        /// <param name="subjectParameterGuid">Идентификатор параметра темы</param>
        /// <param name="textParameterGuid">Идентификатор параметра тела</param>
        /// <param name="macroLinkGuid">Идентификатор связи с макросом</param>
        /// <param name="themeMethodGuid">Идентификатор метода темы</param>
        /// <param name="textMethodGuid">Идентификатор метода тела</param>
        /// <returns>Кортеж (тема, тело)</returns>
        internal static (string subject, string body) GetSubjectAndBody(this EventContext context, ReferenceObject ownerObject, Guid subjectParameterGuid, Guid textParameterGuid, Guid macroLinkGuid, Guid themeMethodGuid, Guid textMethodGuid)
        {
            // The out flags report whether each parameter counts as changed. The macro is
            // consulted only when neither flag is set and a macro link id is given, so editing
            // just one of the two blocks the macro for both.
            var subject = context.GetValue<string>(ownerObject, subjectParameterGuid, out var subjectIsChanged);
            var text = context.GetValue<string>(ownerObject, textParameterGuid, out var textIsChanged);
            if (!subjectIsChanged && !textIsChanged && macroLinkGuid != Guid.Empty)
            {
                var macro = context.GetToOneValue<Macro>(ownerObject, macroLinkGuid);
                if (macro != null)
                {
                    var themeMethodName = context.GetValue<string>(ownerObject, themeMethodGuid);
                    var textMethodName = context.GetValue<string>(ownerObject, textMethodGuid);

                    // Each named method is run on the macro, and its result is turned into a
                    // string. An empty result leaves the parameter value in place, so a macro can
                    // override the subject alone, the body alone, or both.
                    var subjectByMacro = Convert.ToString(macro.Run(context, themeMethodName));
                    var textByMacro = Convert.ToString(macro.Run(context, textMethodName));

                    if (!string.IsNullOrEmpty(subjectByMacro))
                    {
                        subject = subjectByMacro;
                    }

                    if (!string.IsNullOrEmpty(textByMacro))
                    {
                        text = textByMacro;
                    }
                }
            }

            // Neither element of the returned pair is null. The subject also passes through
            // TrimEnd255 before the null check.
            return (subject.TrimEnd255() ?? string.Empty, text ?? string.Empty);
        }

        /// <summary>
        /// Returns four ids in a fixed order: text parameter, macro link, theme method, text
        /// method. SetSubjectAndBody reads them by index, so the order must not change. A
        /// ProcessInitiationObject has only a text parameter, and its Guid.Empty macro link turns
        /// off the macro branch of GetSubjectAndBody. Any other state type throws
        /// NotSupportedException.
        /// </summary>
        internal static Guid[] GetSubjectAndBodyStateGuids(this StateObject state)
        {
            Guid textParameterGuid;
            Guid macroLinkGuid;
            Guid themeMethodGuid;
            Guid textMethodGuid;

            if (state is WorkObject)
            {
                textParameterGuid = WorkObject.Fields.Text;
                macroLinkGuid = WorkObject.Relations.Macro;
                themeMethodGuid = WorkObject.Fields.ThemeMethod;
                textMethodGuid = WorkObject.Fields.TextMethod;
            }
            else if (state is AgreementObject)
            {
                textParameterGuid = AgreementObject.Fields.Text;
                macroLinkGuid = AgreementObject.Relations.Macro;
                themeMethodGuid = AgreementObject.Fields.ThemeMethod;
                textMethodGuid = AgreementObject.Fields.TextMethod;
            }
            else if (state is ClientSideMacrosObject)
            {
                textParameterGuid = ClientSideMacrosObject.Fields.Text;
                macroLinkGuid = ClientSideMacrosObject.Relations.MacroForParameters;
                themeMethodGuid = ClientSideMacrosObject.Fields.ThemeMethod;
                textMethodGuid = ClientSideMacrosObject.Fields.TextMethod;
            }
            else if (state is ProcessInitiationObject)
            {
                textParameterGuid = ProcessInitiationObject.Fields.Text;
                macroLinkGuid = Guid.Empty;
                themeMethodGuid = Guid.Empty;
                textMethodGuid = Guid.Empty;
            }
            else
            {
                throw new NotSupportedException();
            }

            return new Guid[]
            {
                textParameterGuid,
                macroLinkGuid,
                themeMethodGuid,
                textMethodGuid,
            };
        }

        internal static void SetSubjectAndBody(this ProcessMailTask mailTask, EventContext context, StateContextData data, StateObject state, ActiveActionData activeActionData, bool clearComments)
        {
            var guids = GetSubjectAndBodyStateGuids(state);

            (var subject, var body) = ProcessMailTaskExtensions.GetSubjectAndBody(context, state, StateObject.Fields.Name, guids[0], guids[1], guids[2], guids[3]);

            mailTask.Subject = subject;
            mailTask.BuildBodyWithData(data, body, activeActionData, clearComments);
        }

        /// <summary>
        /// Sets the subject and body first, then replaces Data as a whole with a new
        /// ProcessMailData, so any Data set earlier on the task is discarded. The next objects and
        /// the attachments both come from the action's ObjectsList, resolved against the process
        /// storage when there is one.
        /// </summary>
        internal static void SetParameters(this ProcessMailTask mailTask,
            EventContext context, StateContextData data, ActiveActionData activeActionData, User sender,
            IEnumerable<User> executors,
            DateTime? endDate = null, bool isSetNextUser = false,
            bool clearComments = true)
        {
            var state = data.State;
            var storage = data?.Process?.Reference.Storage;
            var nextObjects = ObjectInfo.GetActualCopy(activeActionData.ObjectsList, data.Connection, storage).ToList();

            mailTask.SetSubjectAndBody(context, data, state, activeActionData, clearComments);

            // StartDate is the local current time, and a null endDate leaves the task without an
            // end date.
            mailTask.StartDate = DateTime.Now;
            mailTask.EndDate = endDate;

            mailTask.Data = new ProcessMailData(data.Connection)
            {
                ActiveActionGuid = data.ActiveActionGuid,
                ProcessActionGuid = data.ProcessActionGuid,
                IsSetNextUser = isSetNextUser,
                Process = data.Process,
                State = state,
                Documents = EventHandlerHelper.GetDocuments(context, data.State),
                NextObjects = nextObjects
            };

            foreach (var attachment in ObjectInfo.GetAttachments(activeActionData.ObjectsList, data.Connection, storage))
            {
                mailTask.Attachments.Add(attachment);
            }

            // A null sender leaves OnBehalf as it was.
            if (sender != null)
            {
                mailTask.OnBehalf = new MailUser(sender);
            }

            // Executors are added in the order they are enumerated, one MailTaskExecutor each.
            foreach (var executor in executors)
            {
                mailTask.Executors.Add(new MailTaskExecutor(executor));
            }
        }

        /// <summary>
        /// Returns true only when the task was actually sent. A task with no recipients is saved
        /// unsent, the callback still receives its GlobalId, and the method returns false. A false
        /// result from the before-creating event saves the task and returns false without calling
        /// the callback.
        /// </summary>
        internal static bool SendTask(this ProcessMailTask mailTask, StateContextData data, ActiveActionData activeActionData, Action<ActiveActionData, int> beforeSendAction = null)
        {
            if (mailTask.To.Count == 0)
            {
                mailTask.Save();
                beforeSendAction?.Invoke(activeActionData, mailTask.GlobalId);
                return false;
            }

            using (var beforeCreatingTaskContextData = new BeforeCreatingTaskContextData(data, mailTask))
            {
                if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.BeforeCreatingTaskEvent, beforeCreatingTaskContextData, data.ReferenceObject, false, true))
                {
                    mailTask.Save();
                    return false;
                }

                // Variable changing is ended before the handlers' local changes are selected and
                // merged into the action's variables.
                beforeCreatingTaskContextData.EndChangeVariables();

                var localChanges = beforeCreatingTaskContextData.SelectLocalChanges();
                if (localChanges != null)
                {
                    VariableHelper.MergeChangeable(activeActionData.Variables, localChanges);
                }

                // When handlers changed the objects, the action data is read again, attachments
                // are resynced with save off, and that new data is what the callback receives. The
                // flag is reset so the same changes are not handled twice.
                if (beforeCreatingTaskContextData.HasChangedObjects)
                {
                    activeActionData = beforeCreatingTaskContextData.ActiveAction.GetData();
                    mailTask.SyncAttachments(activeActionData.ObjectsList);
                    beforeCreatingTaskContextData.HasChangedObjects = false;
                }

                mailTask.Send();

                // The callback runs after Send and before the IsSent check, so it runs even when
                // sending failed.
                beforeSendAction?.Invoke(activeActionData, mailTask.GlobalId);

                if (!mailTask.IsSent)
                {
                    // A failed send is reported through EventsManager.Exceptions.Throw. When that
                    // returns false the exception is thrown here; otherwise the method returns
                    // false.
                    Exception exception = new InvalidOperationException(Resources.Strings.Texts.TaskIsNotSendText);

                    if (!EventsManager.Exceptions.Throw(data, exception))
                    {
                        throw exception;
                    }

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Does nothing when the data is null, RuntimeTask is zero or negative, or no task with
        /// that id is found. Otherwise the found task is attached as a MailItemAttachment. The cast
        /// requires the task's account to be a DOCsAccount.
        /// </summary>
        internal static void SetDependentTask(this ProcessMailTask mailTask, ActiveActionData activeActionData)
        {
            if (activeActionData == null || activeActionData.RuntimeTask <= 0)
            {
                return;
            }

            var task = ((DOCsAccount)mailTask.Account).FindTask(activeActionData.RuntimeTask);
            if (task == null)
            {
                return;
            }

            mailTask.Attachments.Add(new MailItemAttachment(task));
        }

        #endregion

        /// <summary>
        /// Returns null for null data. Otherwise the data is serialized twice: the serialized task
        /// data becomes the Data of an ExtendedData wrapper tagged with the data's type name, and
        /// that wrapper is serialized and returned.
        /// </summary>
        public static string GetExtendedDataString(this ServerConnection connection, ProcessMailTaskData taskData)
        {
            if (taskData == null)
            {
                return null;
            }

            var extendedData = new ExtendedData()
            {
                DataType = taskData.GetType().GetTypeName(),
                Data = XmlSerializerManager.Serialize(taskData, connection)
            };

            return XmlSerializerManager.Serialize(extendedData, connection);
        }
    }
}

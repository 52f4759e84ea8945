/*
 * Exposes the running action of a business process to macro code: its active action, mail task or
 * assignment, its attached and auxiliary objects, and its local variables, plus operations to
 * attach and detach objects. Every member reads from the ProcessActionContextData held by the
 * event context. The constructor rejects a context for which that data is null, so later members
 * dereference Data without checks. The current action, mail task and assignment go through
 * GetOrAddObj on private fields, while the object proxies are rebuilt on each read. Each English
 * member has a Russian twin that shares the same fields and forwards to the same Data methods.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Compilation;
using SelroLia.DOCs.Model.Macros.ObjectModel.Processes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Special.NumberFormat;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    /// <summary>
    /// Текущее действие процесса
    /// </summary>
    public abstract class ProcessActionMacroProvider : BusinessProcessMacroProvider
    {
        protected ProcessActionMacroProvider(EventContext context)
            : base(context)
        {
            // If GetData yields null for this context the provider is unusable, so construction
            // stops here rather than letting each macro member fail later with a null reference.
            if (this.Data == null)
            {
                throw new InvalidOperationException("Invalid context data type");
            }
        }
        /// <summary>
        /// Hides the base Data with the action-specific type; it calls GetData on every read
        /// instead of storing the result.
        /// </summary>
        public new ProcessActionContextData Data
        {
            get
            {
                return this.GetData<ProcessActionContextData>();
            }
        }

        /// <summary>
        /// Wraps the current active action in an accessor of type T using the given factory; the
        /// English and Russian properties pass RefObj.CreateInstance and Объект.CreateInstance
        /// respectively.
        /// </summary>
        private T CreateActiveAction<T>(Func<ReferenceObject, MacroContext, T> createAccessor)
            where T : ObjectAccessor
        {
            return this.Data.CreateProxyActiveAction<T>(createAccessor, Context);
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the process does not send
        /// tasks as mail or when the mail account has no ProcessMailTask for the action's runtime
        /// task.
        /// </summary>
        private T CreateMailTask<T>(Func<ProcessMailTask, MacroContext, T> creator)
        {
            if (this.Data.Process.TaskSendMode != TaskSendMode.MailTasks)
            {
                return default(T);
            }

            ActiveActionData activeAction = this.Data.ActiveAction.GetData();
            // The as cast turns a found task of any other type into null, which then takes the
            // same default(T) path as a missing one.
            ProcessMailTask mailTask = this.Data.Connection.Mail.DOCsAccount.FindTask(activeAction.RuntimeTask) as ProcessMailTask;

            if (mailTask == null)
            {
                return default(T);
            }

            return creator(mailTask, this.Context);
        }

        /// <summary>
        /// Mirrors CreateMailTask for processes that send tasks as assignments: the runtime task is
        /// looked up in a new AssignmentReference on the same connection, and default(T) comes back
        /// when the mode differs or nothing is found.
        /// </summary>
        private T CreateAssignment<T>(Func<ReferenceObject, MacroContext, T> creator)
        {
            if (this.Data.Process.TaskSendMode != TaskSendMode.Assignments)
            {
                return default(T);
            }

            ActiveActionData activeAction = this.Data.ActiveAction.GetData();
            AssignmentReferenceObject assignment = new AssignmentReference(this.Data.Connection).Find(activeAction.RuntimeTask);

            if (assignment == null)
            {
                return default(T);
            }

            return creator((ReferenceObject)assignment, this.Context);
        }
        #region MacroProperties

        /// <summary>
        /// The English and Russian properties pass the same field to GetOrAddObj, so they share
        /// whatever it stores there rather than keeping separate copies.
        /// </summary>
        private ObjectAccessor _currentActiveAction;
        private MailTaskAccessor _currentMailTask;
        private ObjectAccessor _currentAssignment;

        [Info(Language.EN, "Current action")]
        public RefObj CurrentActiveAction
        {
            get
            {
                // The factory sits inside a lambda, so CreateActiveAction runs only if GetOrAddObj
                // invokes it.
                return GetOrAddObj(ref _currentActiveAction, new Func<RefObj>(()=>
                    CreateActiveAction(RefObj.CreateInstance)));
            }
        }

        [Info(Language.EN, "Current mail task")]
        public MailTaskObj CurrentMailTask
        {
            get
            {
                // CreateMailTask yields null when the send mode is not MailTasks or no task
                // matches, so the factory handed to GetOrAddObj may produce null.
                return GetOrAddObj(ref _currentMailTask, new Func<MailTaskObj>(()=>
                    CreateMailTask(MailTaskObj.CreateInstance)));
            }
        }

        [Info(Language.EN, "Current assignment")]
        public RefObj CurrentAssignment
        {
            get
            {
                // A process has one TaskSendMode, so at most one of this factory and the
                // CurrentMailTask factory can yield an object; in a mail-task process this one
                // produces null.
                return GetOrAddObj(ref _currentAssignment, new Func<RefObj>(()=>
                    CreateAssignment(RefObj.CreateInstance)));
            }
        }

        [Info(Language.EN)]
        public RefObj Object
        {
            get
            {
                // No field holds this proxy: each read calls CreateProxyAttachedObject again, so
                // two reads may return different accessor instances.
                return this.Data.CreateProxyAttachedObject(RefObj.CreateInstance, Context);
            }
        }

        [Info(Language.EN)]
        public RefObjList Objects
        {
            get
            {
                // Rebuilt on every read, like Object, but wraps the attached objects as a list.
                return this.Data.CreateProxyAttachedObjects(RefObjList.CreateInstance, Context);
            }
        }

        [Info(Language.EN, "Auxiliary objects")]
        public RefObjList AppendantObjects
        {
            get
            {
                // Same per-read construction, over the auxiliary objects instead of the attached
                // ones.
                return this.Data.CreateProxyAppendantObjects(RefObjList.CreateInstance, Context);
            }
        }

        /// <summary>
        /// A single accessor is shared by LocalVariables and ЛокальныеПеременные; only its
        /// CurrentLanguage changes between the two paths.
        /// </summary>
        private ChangeableProcessVariableAccessor _localVariables;

        [Info(Language.EN, "Local variable", @"LocalVariables[""variableName""]")]
        [RegisterProperty(Type = PropertyType.LocalVariable)]
        public ChangeableProcessVariableAccessor LocalVariables
        {
            get
            {
                return GetLocalVariables(Language.EN);
            }
        }

        /// <summary>
        /// Creates the accessor on first use and reuses it afterwards, but sets CurrentLanguage on
        /// every call. Example: reading LocalVariables and then ЛокальныеПеременные leaves the one
        /// shared accessor set to RU. Any reference still held from the English read is affected
        /// too.
        /// </summary>
        private ChangeableProcessVariableAccessor GetLocalVariables(Language language)
        {
            ChangeableProcessVariableAccessor localVariables = _localVariables ??
                (_localVariables = this.Data.CreateProxyLocalVariables(ChangeableProcessVariableAccessor.CreateInstance, Context));
            localVariables.CurrentLanguage = language;

            return localVariables;
        }

        [Info(Language.EN, "Include object")]
        public void IncludeObject(RefObj refObj)
        {
            // Attachment changes go straight to the context data; this provider keeps no object
            // list of its own.
            this.Data.IncludeObject(refObj);
        }

        [Info(Language.EN, "Include objects")]
        public void IncludeObjects(IEnumerable<RefObj> refObjs)
        {
            this.Data.IncludeObjects(refObjs);
        }

        [Info(Language.EN, "Include appendant object")]
        public void IncludeAppendantObject(RefObj refObj)
        {
            this.Data.IncludeAppendantObject(refObj);
        }

        [Info(Language.EN, "Include appendant objects")]
        public void IncludeAppendantObjects(IEnumerable<RefObj> refObjs)
        {
            this.Data.IncludeAppendantObjects(refObjs);
        }

        [Info(Language.EN, "Detach object")]
        public void DetachObject(RefObj refObj)
        {
            // The detach members mirror the include members one for one and likewise pass their
            // argument to Data unchanged.
            this.Data.DetachObject(refObj);
        }

        [Info(Language.EN, "Detach objects")]
        public void DetachObjects(IEnumerable<RefObj> refObjs)
        {
            this.Data.DetachObjects(refObjs);
        }

        [Info(Language.EN, "Detach appendant object")]
        public void DetachAppendantObject(RefObj refObj)
        {
            this.Data.DetachAppendantObject(refObj);
        }

        [Info(Language.EN, "Detach appendant objects")]
        public void DetachAppendantObjects(IEnumerable<RefObj> refObjs)
        {
            this.Data.DetachAppendantObjects(refObjs);
        }

        [Info(Language.EN, "Detach all objects")]
        public void DetachAllObjects()
        {
            this.Data.DetachAllObjects();
        }
        #endregion

        #region RuMacros
        /// <summary>
        /// Key names the English member this Russian entry mirrors; the property shares
        /// _currentActiveAction with CurrentActiveAction.
        /// </summary>
        [Info(Language.RU, "Текущее действие", Key = "CurrentActiveAction", AdditionalName = "Действие")]
        public Объект ТекущееДействиеПроцесса
        {
            get
            {
                return GetOrAddObj(ref _currentActiveAction, new Func<Объект>(() =>
                    CreateActiveAction(Объект.CreateInstance)));
            }
        }

        [Info(Language.RU, "Текущее задание", Key = "CurrentMailTask")]
        public Задание ТекущееЗадание
        {
            get
            {
                // Shares _currentMailTask with CurrentMailTask, so both properties work through
                // one field.
                return GetOrAddObj(ref _currentMailTask, new Func<Задание>(() =>
                    CreateMailTask(Задание.CreateInstance)));
            }
        }

        [Info(Language.RU, "Текущее поручение", Key = "CurrentAssignment")]
        public Объект ТекущееПоручение
        {
            get
            {
                return GetOrAddObj(ref _currentAssignment, new Func<Объект>(() =>
                    CreateAssignment(Объект.CreateInstance)));
            }
        }

        [Info(Language.RU, Key = "Object")]
        public Объект Объект
        {
            get
            {
                return this.Data.CreateProxyAttachedObject(Объект.CreateInstance, Context);
            }
        }

        [Info(Language.RU, Key = "Objects")]
        public Объекты Объекты
        {
            get
            {
                return this.Data.CreateProxyAttachedObjects(Объекты.CreateInstance, Context);
            }
        }

        [Info(Language.RU, "Вспомогательные объекты", Key = "AppendantObjects")]
        public Объекты ВспомогательныеОбъекты
        {
            get
            {
                return this.Data.CreateProxyAppendantObjects(Объекты.CreateInstance, Context);
            }
        }

        [Info(Language.RU, "Локальная переменная", @"ЛокальныеПеременные[""имяПеременной""]", Key = "LocalVariables")]
        public ChangeableProcessVariableAccessor ЛокальныеПеременные
        {
            get
            {
                // Passing RU switches the shared accessor's language, as described for
                // GetLocalVariables.
                return GetLocalVariables(Language.RU);
            }
        }

        [Info(Language.RU, "Подключить объект", Key = "IncludeObject")]
        public void ПодключитьОбъект(Объект объект)
        {
            // The Russian include and detach members forward to the same Data methods as the
            // English members named in their Key.
            this.Data.IncludeObject(объект);
        }

        [Info(Language.RU, "Подключить объекты", Key = "IncludeObjects")]
        public void ПодключитьОбъекты(IEnumerable<Объект> объекты)
        {
            this.Data.IncludeObjects(объекты);
        }

        [Info(Language.RU, "Подключить вспомогательный объект", Key = "IncludeAppendantObject")]
        public void ПодключитьВспомогательныйОбъект(Объект объект)
        {
            this.Data.IncludeAppendantObject(объект);
        }

        [Info(Language.RU, "Подключить вспомогательные объекты", Key = "IncludeAppendantObjects")]
        public void ПодключитьВспомогательныеОбъекты(IEnumerable<Объект> объекты)
        {
            this.Data.IncludeAppendantObjects(объекты);
        }

        [Info(Language.RU, "Отключить объект", Key = "DetachObject")]
        public void ОтключитьОбъект(Объект объект)
        {
            this.Data.DetachObject(объект);
        }

        [Info(Language.RU, "Отключить объекты", Key = "DetachObjects")]
        public void ОтключитьОбъекты(IEnumerable<Объект> объекты)
        {
            this.Data.DetachObjects(объекты);
        }

        [Info(Language.RU, "Отключить вспомогательный объект", Key = "DetachAppendantObject")]
        public void ОтключитьВспомогательныйОбъект(Объект объект)
        {
            this.Data.DetachAppendantObject(объект);
        }

        [Info(Language.RU, "Отключить вспомогательные объекты", Key = "DetachAppendantObjects")]
        public void ОтключитьВспомогательныеОбъекты(IEnumerable<Объект> объекты)
        {
            this.Data.DetachAppendantObjects(объекты);
        }

        [Info(Language.RU, "Отключить все объекты", Key = "DetachAllObjects")]
        public void ОтключитьВсеОбъекты()
        {
            this.Data.DetachAllObjects();
        }
        #endregion
    }
}

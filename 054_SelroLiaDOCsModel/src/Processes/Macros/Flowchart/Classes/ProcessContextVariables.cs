using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities;
using SelroLia.DOCs.Model.Processes.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;
using CommonTexts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Classes
{
    /// <summary>
    /// Переменная, предоставляющая текущий процесс.
    /// </summary>
    internal sealed class CurrentProcessContextVariableInfo : ProcessContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Создает переменную, предоставляющую текущий процесс.
        /// </summary>
        public CurrentProcessContextVariableInfo()
            : base(Texts.CurrentProcessText, "CurrentProcess", DefaultSupportedType.ReferenceObject, Texts.CurrentProcessActivityDescription)
        {
            // The three settings restrict the value to process objects of the processes reference.
            ImageResource = "ProcessIcon";
            Reference = ProcessesReference.ReferenceGuid;
            Classes = new[]
            {
                ProcessesClasses.Process
            };
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, доступный для перетаскивания на поле макроса.
        /// </summary>
        public override Type ActivityType => typeof(CurrentProcessActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(ActivityContext context)
        {
            // A null event context, outside a process event, yields null.
            return GetValue(context.GetEventContext());
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(ActivityContext context)
        {
            return context.GetCurrentProcess();
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(MacroContext context)
        {
            return GetValue(context as EventContext);
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(MacroContext context)
        {
            // The raw process object is wrapped for macro use. Non-reference values become null
            // through "as" before wrapping.
            return context.CreateObject(GetValue(context) as ReferenceObject);
        }

        private static object GetValue(EventContext context)
        {
            // Only a null context is guarded. A context whose Data is null would throw here.
            return context?.Data.Process;
        }

        #endregion
    }

    /// <summary>
    /// Переменная, предоставляющая автора процесса.
    /// </summary>
    internal sealed class WorkflowAuthorContextVariableInfo : ProcessContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Создает переменную, предоставляющую автора процесса.
        /// </summary>
        public WorkflowAuthorContextVariableInfo()
            : base(Texts.WorkflowAuthorText, "WorkflowAuthor", DefaultSupportedType.ReferenceObject, Texts.WorkflowAuthorActivityDescription)
        {
            ImageResource = "WorkflowRoleIcon";
            Reference = SystemParameterGroups.Users;
            // Same class identifier as the executor variables, so all three user-typed variables
            // accept the same user objects.
            Classes = new[]
            {
                new Guid("E280763E-CE5A-4754-9A18-DD17554B0FFD")
            };
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, доступный для перетаскивания на поле макроса.
        /// </summary>
        public override Type ActivityType => typeof(WorkflowAuthorActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(ActivityContext context)
        {
            return GetValue(context.GetEventContext());
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(ActivityContext context)
        {
            return context.GetWorkflowAuthor();
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(MacroContext context)
        {
            return GetValue(context as EventContext);
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(MacroContext context)
        {
            return context.CreateObject(GetValue(context) as ReferenceObject);
        }

        private static object GetValue(EventContext context)
        {
            // Null outside a process event. Reading the author is delegated to the data extension.
            return context?.Data.GetWorkflowAuthor();
        }

        #endregion
    }

    /// <summary>
    /// Переменная, предоставляющая первый прикреплённый объект первого действия.
    /// </summary>
    internal sealed class AttachedObjectProcessContextVariableInfo : ProcessContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Создает переменную, предоставляющую первый прикреплённый объект первого действия.
        /// </summary>
        public AttachedObjectProcessContextVariableInfo()
            : base(CommonTexts.ObjectCaption, "AttachedObjectProcess", DefaultSupportedType.ReferenceObject, Texts.AttachedObjectProcessActivityDescription)
        {
            ImageResource = "Icons.Attachments_small";
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, доступный для перетаскивания на поле макроса.
        /// </summary>
        public override Type ActivityType => typeof(AttachedObjectProcessActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(ActivityContext context)
        {
            return GetValue(context.GetEventContext());
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(ActivityContext context)
        {
            return context.GetAttachedObject();
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(MacroContext context)
        {
            return GetValue(context as EventContext);
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(MacroContext context)
        {
            return context.CreateObject(GetValue(context) as ReferenceObject);
        }

        private static object GetValue(EventContext context)
        {
            if (context == null)
                return null;

            // Only process-action data carries attachments. Other events give null, not an empty
            // result.
            if (context.Data is ProcessActionContextData actionContextData)
            {
                ReferenceObject[] attachedObjects = actionContextData.GetAttachedObjects();
                // The first attachment, or null when the action has none.
                return attachedObjects.FirstOrDefault();
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Переменная, предоставляющая набор прикреплённых объектов первого действия.
    /// </summary>
    internal sealed class AttachedObjectsProcessContextVariableInfo : ProcessContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Создает переменную, предоставляющую набор прикреплённых объектов первого действия.
        /// </summary>
        public AttachedObjectsProcessContextVariableInfo()
            : base(CommonTexts.ObjectsText, "AttachedObjectsProcess", DefaultSupportedType.ReferenceObjectList, Texts.AttachedObjectsProcessActivityDescription)
        {
            ImageResource = "Icons.Attachments_small";
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, доступный для перетаскивания на поле макроса.
        /// </summary>
        public override Type ActivityType => typeof(AttachedObjectsProcessActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(ActivityContext context)
        {
            return GetValue(context.GetEventContext());
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(ActivityContext context)
        {
            return context.GetAttachedObjects();
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(MacroContext context)
        {
            return GetValue(context as EventContext);
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(MacroContext context)
        {
            // The cast holds because the private GetValue always returns a ReferenceObject
            // sequence, never null.
            return context.CreateObjects((IEnumerable<ReferenceObject>)GetValue(context));
        }

        private static object GetValue(EventContext context)
        {
            // Empty, not null, so list consumers and the cast in GetAccessorValue need no null
            // check.
            if (context == null)
                return Array.Empty<ReferenceObject>();

            if (context.Data is ProcessActionContextData actionContextData)
            {
                return actionContextData.GetAttachedObjects();
            }

            return Array.Empty<ReferenceObject>();
        }

        #endregion
    }

    /// <summary>
    /// Переменная, предоставляющая набор дополнительных объектов первого действия.
    /// </summary>
    internal sealed class AppendantObjectsProcessContextVariableInfo : ProcessContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Создает переменную, предоставляющую набор дополнительных объектов первого действия.
        /// </summary>
        public AppendantObjectsProcessContextVariableInfo()
            : base(Texts.AppendantObjects, "AppendantObjectsProcess", DefaultSupportedType.ReferenceObjectList, Texts.AppendantObjectsProcessActivityDescription)
        {
            ImageResource = "Icons.Object_small";
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, доступный для перетаскивания на поле макроса.
        /// </summary>
        public override Type ActivityType => typeof(AppendantObjectsProcessActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(ActivityContext context)
        {
            return GetValue(context.GetEventContext());
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(ActivityContext context)
        {
            return context.GetAppendantObjects();
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(MacroContext context)
        {
            return GetValue(context as EventContext);
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(MacroContext context)
        {
            return context.CreateObjects((IEnumerable<ReferenceObject>)GetValue(context));
        }

        private static object GetValue(EventContext context)
        {
            if (context == null)
                return Array.Empty<ReferenceObject>();

            // Only process-action data has appendant objects. Every other case returns an empty
            // array.
            if (context.Data is ProcessActionContextData actionContextData)
            {
                return actionContextData.GetAppendantObjects();
            }

            return Array.Empty<ReferenceObject>();
        }

        #endregion
    }

    /// <summary>
    /// Переменная, предоставляющая первого исполнителя первого пользовательского состояния.
    /// </summary>
    internal sealed class ExecutorProcessContextVariableInfo : ProcessContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Создает переменную, предоставляющую первого исполнителя первого пользовательского состояния.
        /// </summary>
        public ExecutorProcessContextVariableInfo()
            : base(CommonTexts.ExecutorText, "ExecutorProcess", DefaultSupportedType.ReferenceObject, Texts.ExecutorProcessActivityDescription)
        {
            ImageResource = "UserIcon";
            Reference = SystemParameterGroups.Users;
            Classes = new[]
            {
                new Guid("E280763E-CE5A-4754-9A18-DD17554B0FFD")
            };
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, доступный для перетаскивания на поле макроса.
        /// </summary>
        public override Type ActivityType => typeof(ExecutorProcessActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(ActivityContext context)
        {
            return GetValue(context.GetEventContext());
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(ActivityContext context)
        {
            return context.GetExecutor();
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(MacroContext context)
        {
            return GetValue(context as EventContext);
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(MacroContext context)
        {
            // Wrapped as a user. A null executor passes through as null.
            return context.CreateObject(GetValue(context) as User);
        }

        private static object GetValue(EventContext context)
        {
            if (context == null)
                return null;

            EventContextData contextData = context.Data;

            // Executors exist only when entering or leaving an agreement state. Every other event
            // gives null.
            if (contextData is EnterAgreementStateContextData agreementStateContextData)
            {
                // A null or empty executor list both give null.
                return agreementStateContextData.Executors?.FirstOrDefault();
            }

            if (contextData is ExitAgreementStateContextDataEx agreementStateContextDataEx)
            {
                return agreementStateContextDataEx.Executors?.FirstOrDefault();
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Переменная, предоставляющая набор исполнителей первого пользовательского состояния.
    /// </summary>
    internal sealed class ExecutorsProcessContextVariableInfo : ProcessContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Создает переменную, предоставляющую набор исполнителей первого пользовательского состояния.
        /// </summary>
        public ExecutorsProcessContextVariableInfo()
            : base(Texts.Executors, "ExecutorsProcess", DefaultSupportedType.ReferenceObjectList, Texts.ExecutorsProcessActivityDescription)
        {
            ImageResource = "UserIcon";
            Reference = SystemParameterGroups.Users;
            Classes = new[]
            {
                new Guid("E280763E-CE5A-4754-9A18-DD17554B0FFD")
            };
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает тип активности, доступный для перетаскивания на поле макроса.
        /// </summary>
        public override Type ActivityType => typeof(ExecutorsProcessActivity);

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(ActivityContext context)
        {
            return GetValue(context.GetEventContext());
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(ActivityContext context)
        {
            return context.GetExecutors();
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetValue(MacroContext context)
        {
            return GetValue(context as EventContext);
        }

        /// <summary>
        /// Возвращает значение, предоставляемое переменной, которое можно использовать в макросе процесса.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Значение.</returns>
        public override object GetAccessorValue(MacroContext context)
        {
            // The cast holds because the private GetValue never returns null.
            return context.CreateObjects((IEnumerable<User>)GetValue(context));
        }

        private static object GetValue(EventContext context)
        {
            if (context == null)
                return Array.Empty<User>();

            EventContextData contextData = context.Data;

            if (contextData is EnterAgreementStateContextData agreementStateContextData)
            {
                // A null executor list becomes an empty array, so the list variable is never null.
                return agreementStateContextData.Executors ?? Array.Empty<User>();
            }

            if (contextData is ExitAgreementStateContextDataEx agreementStateContextDataEx)
            {
                return agreementStateContextDataEx.Executors ?? Array.Empty<User>();
            }

            // Events other than agreement enter/exit yield an empty list.
            return Array.Empty<User>();
        }

        #endregion
    }
}

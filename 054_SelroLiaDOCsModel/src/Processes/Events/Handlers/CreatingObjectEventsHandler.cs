/*
 * Handles the enter and exit events of a process state that creates a reference object. On enter
 * it raises the plain enter-state event through ProvideMacroExit, then creates the object. It
 * finds the reference named by the state, creates a new object or copies a prototype, and fills in
 * parameters. It raises a saving event, ends changes and checks the result in on the desktop.
 * Optionally it attaches the object to the active action and stores it in a process variable. Any
 * failure cancels pending changes or undoes the checkout and then rethrows. Exit updates variables
 * and comments, sets the next objects, unregisters, raises the exit-state event and, if that
 * returns true, applies changes and follows the transitions.
 */
namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    using System;
    using System.Collections.Generic;

    using Common.Extensions;

    using Model.Classes;
    using Model.Desktop;
    using Model.Parameters;
    using Model.Reports;
    using Model.Processes.Events.Contexts;
    using Model.Processes.Events.Contexts.Data;
    using Model.Processes.Variables;
    using Model.References;
    using Model.References.Procedures;
    using Model.References.ActiveAction;
    using Model.References.ActiveActions;
    using Model.Search.Path;
    using Model.Structure;
    using Model.Processes.Objects;

    using Resources.Strings;

    /// <summary>
    /// Обработчик событий состояния "Создание объекта"
    /// </summary>
    internal sealed class CreatingObjectEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        private const string _enterEventHandlerName = "\"CreatingObject\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"CreatingObject\" state \"Exit\" event handler";

        /// <summary>
        /// Регистрация обработчиков системных событий
        /// </summary>
        protected override void RegisterDelegates()
        {
            this.Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.CreatingObject);
            this.Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.CreatingObject);
        }

        /// <summary>
        /// Обработчик входящего системного события "Enter" состояния "Создание объекта"
        /// </summary>
        public void Enter(EventContext context, StateContextData data)
        {
            Register();
            // The enter event is raised inside ProvideMacroExit, and a false result leaves the
            // state without creating anything.
            if (!context.ProvideMacroExit(() => ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context)))
            {
                return;
            }
            var variable = CreateObject(context, data);
            // The returned collection is null when nothing was created or no matching variable
            // received the object, and it is passed to ExitBegin in either case.
            context.ExitBegin(data, variable);
        }

        /// <summary>
        /// Обработчик входящего системного события "Exit" состояния "Создание объекта"
        /// </summary>
        public void Exit(EventContext context, ExitStateContextData data)
        {
            // The variable, next-object and comment updates all run before Unregister and the exit
            // event.
            UpdateVariables();
            UpdateLocalVariables();
            SetNextObjects();
            UpdateComments();
            Unregister();
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context))
            {
                return;
            }
            ApplyChanges(data);
            data.ActiveAction.GoTransitions(data);
        }

        /// <summary>
        /// Returns data.Variables only when a named process variable of reference-object type
        /// received the new object; otherwise it returns null.
        /// </summary>
        private static ProcessVariableCollection CreateObject(EventContext context, StateContextData data)
        {
            var state = (CreatingObject)context.ReferenceObject;
            var activeActionData = data.ActiveAction.GetData();
            ReferenceObject referenceObject = null;
            ReferenceObjectSaveSet referenceObjectSaveSet = null;
            ProcessVariableCollection classVariable = null;
            try
            {
                // The reference GUID comes from the state's parameter value as text and is looked
                // up in the connection's reference catalog.
                string referenceGuid = context.GetValue(state, CreatingObject.Fields.ReferenceGuid, null)?.ToString();
                var referenceInfo = context.Connection.ReferenceCatalog.Find(referenceGuid);

                //Если справочник не найден или не актуален - создание объекта невозможно
                if (referenceInfo == null || referenceInfo.ActivityStatus != GroupActivityStatus.Normal)
                {
                    // Returning here happens before any object exists, so the catch block has
                    // nothing to undo.
                    return null;
                }
                var reference = referenceInfo.CreateReference();
                // The disposable from this call is held for the whole creation and released when
                // the block ends.
                using (reference.ClearAndHoldUseConfigurationSettings())
                {
                    string classGuid = context.GetValue(state, CreatingObject.Fields.ClassGuid, null)?.ToString();
                    if (classGuid != null)
                    {
                        // Example: "abc^def" becomes "def". A separator at index 0 is not
                        // stripped, so "^def" is looked up unchanged.
                        int separatorIndex = classGuid.IndexOf('^');
                        if (separatorIndex > 0)
                        {
                            classGuid = classGuid.Substring(separatorIndex + 1);
                        }
                    }
                    // A missing or empty class GUID passes a null class to creation or copying.
                    ClassObject classObject = string.IsNullOrEmpty(classGuid) ? null : referenceInfo.Classes.Find(classGuid);
                    // Parent and prototype GUIDs default to Guid.Empty when the state gives no
                    // value.
                    var parentGuid = context.GetValue(state, CreatingObject.Fields.ParentGuid, Guid.Empty);
                    var parentReferenceObject = reference.Find(parentGuid);
                    var prototypeGuid = context.GetValue(state, CreatingObject.Fields.PrototypeGuid, Guid.Empty);
                    // A prototype is looked up only for a non-empty GUID, and only if the
                    // reference has a prototype collection.
                    var prototype = prototypeGuid == Guid.Empty ? null : reference.Prototypes?.Find(prototypeGuid);
                    if (prototype == null)
                        referenceObject = reference.CreateReferenceObject(parentReferenceObject, classObject);
                    else
                    {
                        // Copying a prototype returns a copy set; the new object is taken from it,
                        // and this set is what is later ended or cancelled.
                        referenceObjectSaveSet = reference.CopyReferenceObject(prototype, parentReferenceObject, classObject, false);
                        referenceObject = ((ReferenceObjectCopySet)referenceObjectSaveSet).GetNewObject(prototype);
                    }
                    if (referenceObject == null)
                    {
                        throw new InvalidOperationException(nameof(referenceObject));
                    }

                    // заполнение параметров параметрами из Состояния-объекта
                    foreach (CreatingParameterObject element in state.CreatingParameters)
                    {
                        // The parameter may arrive as a ParameterInfo, a path string, a GUID or a
                        // ReferencePath. Each form is resolved below, and anything else leaves it
                        // unresolved.
                        var parameterValue = context.GetValue(element, CreatingParameterObject.Fields.Parameter, null);
                        var dataValue = context.GetValue(element, CreatingParameterObject.Fields.Value, null);
                        if (!(parameterValue is ParameterInfo parameterInfo))
                        {
                            if (parameterValue is string)
                            {
                                // A string counts only if it parses as a reference path whose
                                // current item is a parameter item.
                                parameterInfo = ReferencePath.TryParse(parameterValue as string, context.Connection, out ReferencePath referencePath) ?
                                    (referencePath.CurrentItem as ParameterPathItem)?.Parameter : null;
                            }
                            else if (parameterValue is Guid)
                            {
                                // A GUID is looked up among the reference's one-to-one parameters.
                                parameterInfo = reference.ParameterGroup.OneToOneParameters.Find((Guid)parameterValue);
                            }
                            else if (parameterValue is ReferencePath)
                            {
                                parameterInfo = (((ReferencePath)parameterValue).CurrentItem as ParameterPathItem)?.Parameter;
                            }
                            else
                            {
                                parameterInfo = null;
                            }
                        }
                        if (parameterInfo != null)
                        {
                            var parameter = referenceObject.ParameterValues.GetParameter(parameterInfo);
                            if (parameter != null)
                            {
                                // A null value falls back to the parameter's default. Entries
                                // whose parameter cannot be resolved are skipped without error.
                                parameter.Value = dataValue ?? parameterInfo.DefaultValue;
                            }
                        }
                    }

                    var savingContext = new CreatingObjectSavingContextData(data, referenceObject);
                    // The saving event is raised while the object is still being changed, and its
                    // result is not checked.
                    ProcessEventContext.RaiseEvent(ProcessEventsProvider.CreatingObjectSavingEvent, savingContext, state);

                    // Without a prototype, the object's own save set is used, and it may still be
                    // null.
                    if (referenceObjectSaveSet == null)
                        referenceObjectSaveSet = referenceObject.SaveSet;

                    var obj = new List<ReferenceObject>();
                    if (referenceObjectSaveSet != null)
                    {
                        // Only objects whose reference supports the desktop are collected for
                        // check-in.
                        foreach (var add in referenceObjectSaveSet)
                        {
                            if (add.Reference.ParameterGroup.SupportsDesktop)
                                obj.Add(add);
                        }
                        referenceObjectSaveSet.EndChanges();
                    }
                    else
                    {
                        if (referenceObject.Reference.ParameterGroup.SupportsDesktop)
                            obj.Add(referenceObject);
                        referenceObject.EndChanges();
                    }
                    if (obj.Count > 0)
                    {
                        // Check-in follows EndChanges, so it covers saved objects only.
                        Desktop.CheckIn(obj, Texts.BusinessProcessesText, false);
                    }
                    if ((bool)state.AttachToProcess)
                    {
                        // Records the new object in the active action's object list, which is
                        // saved at the end of this block.
                        activeActionData.ObjectsList.Add(ObjectInfo.Create(referenceObject, true, true));
                    }

                    if (!state.Variable.IsEmpty)
                    {
                        // Example: if the variable already holds [a, b], it becomes [a, b, new].
                        // Any other value is replaced by the new object. Variables not of
                        // reference-object type are left alone.
                        var variable = VariableHelper.FindVariable(data, data.Variables, ((Parameter<string>)state.Variable).Value);
                        if (variable != null && variable.Type.IsInherit<ReferenceObject>())
                        {
                            if (variable.Value is ReferenceObject[] referenceObjects)
                            {
                                variable.Value = (new List<ReferenceObject>(referenceObjects)
                                    { referenceObject }).ToArray();
                            }
                            else
                            {
                                variable.Value = referenceObject;
                            }
                            classVariable = data.Variables;
                        }
                    }
                    // Persists the active action data, including any object attached above.
                    ActiveActionManager.TrySaveData(data.ActiveAction, activeActionData);
                }
                return classVariable;
            }
            catch
            {
                /*отмена операций изменения объекта справочника и состояния объекта*/
                if (referenceObjectSaveSet != null)
                {
                    // Undoes the pending save set first. Then the object's own changes are
                    // cancelled if it is still being changed, or its checkout is undone if
                    // possible, before the exception is rethrown.
                    referenceObjectSaveSet.CancelChanges();
                }
                if (referenceObject != null)
                {
                    if (referenceObject.Changing)
                    {
                        referenceObject.CancelChanges();
                    }
                    else if (referenceObject.CanUndoCheckOut)
                    {
                        Desktop.UndoCheckOut(referenceObject);
                    }
                }
                throw;
            }
        }
    }
}

/*
 * Handles entry to and exit from the "Changing access" process state by rewriting object-level
 * access rights on objects reached from the route. Enter raises the enter event and then works
 * through each "change access" item on the state. For each item it resolves a reference, an object
 * type and a link path, from static fields or from dynamic parameters. It then collects the target
 * objects from the route objects and rewrites their access with AccessManager before starting the
 * exit. Exit updates local variables, next objects and comments, and calls Unregister, which pairs
 * with the Register call at the start of Enter. It then raises the exit event and, only if that
 * succeeds, applies changes and follows transitions.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Класс, предоставляющий методы обратных вызовов для события "Изменение доступа".
    /// </summary>
    internal sealed class ChangingAccessEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        /// <summary>
        /// These labels are passed to Register in RegisterDelegates to name the two handlers bound
        /// to the ChangingAccess state key.
        /// </summary>
        private const string _enterEventHandlerName = "\"Changing access\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Changing access\" state \"Exit\" event handler";

        /// <inheritdoc />
        protected override void RegisterDelegates()
        {
            // Enter receives StateContextData and Exit receives ExitStateContextData, and both are
            // keyed to the same state type.
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.ChangingAccess);
            Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.ChangingAccess);
        }

        #region Обработчик события входа в состояние "Изменение доступа" 
        /// <summary>
        /// Метод-обработчик события входа в состояние "Изменение доступа".
        /// </summary>
        /// <param name="context">Контекст события процесса.</param>
        /// <param name="data">Данные контекста входа в состояние.</param>
        public void Enter(EventContext context, StateContextData data)
        {
            Register();

            // The cast throws InvalidCastException if the state bound to this key is not a
            // ChangingAccessObject.
            ChangingAccessObject state = (ChangingAccessObject)data.State;

            // Генерация события входа в состояние "Изменение доступа"
            if (!context.ProvideMacroExit(() => ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context, false)))
            {
                // Завершить шаг
                return;
            }

            // Будем работать только с объектами
            ActiveActionData activeActionData = data.ActiveAction.GetData();
            // Группа "Доступ на объект"
            AccessGroup[] accessGroups = context.Connection.AccessGroups.Where(ag => ag.Type == Model.Access.AccessType.Object && !ag.IsTemporary).ToArray();
            // Элементы "Изменить доступ"
            ChangingAccessListObject[] changingAccessListObjects = state.GetChangingAccesses().ToArray();
            // Объекты маршрута
            ReferenceObject[] referenceObjects = activeActionData.GetReferenceObjects().ToArray();

            // Each item is resolved and applied on its own, so its reference, type, path and
            // access list do not carry over to the next item.
            foreach (ChangingAccessListObject changingAccess in changingAccessListObjects)
            {
                Guid referenceGuid, objectTypeGuid;

                string linkPath = changingAccess.LinkPath;
                // Once the reference comes from a parameter, the static type and path are ignored
                // unless they are parameters too.
                bool isDynamicReferenceAndTypePath = false;

                // Динамические значения: вычисление ссылки
                if (context.ExistParameterValue(changingAccess, ChangingAccessListObject.Fields.ReferenceGuid))
                {
                    isDynamicReferenceAndTypePath = true;

                    // A parameter value that is null or not a ReferenceInfo yields Guid.Empty.
                    referenceGuid = (context.GetParameterValue(changingAccess, ChangingAccessListObject.Fields.ReferenceGuid) as ReferenceInfo)?.Guid ?? Guid.Empty;
                }
                else
                {
                    referenceGuid = changingAccess.ReferenceGuid;
                }

                // Динамические значения: вычисление типа
                if (context.ExistParameterValue(changingAccess, ChangingAccessListObject.Fields.ObjectType))
                {
                    objectTypeGuid = (context.GetParameterValue(changingAccess, ChangingAccessListObject.Fields.ObjectType) as ClassObject)?.Guid ?? Guid.Empty;
                }
                else if (isDynamicReferenceAndTypePath)
                {
                    // A dynamic reference with a static type leaves the type empty instead of
                    // using the stored one.
                    objectTypeGuid = Guid.Empty;
                }
                else
                {
                    // With no dynamic values, the stored object type is converted through GetGuid.
                    objectTypeGuid = GetGuid(changingAccess.ObjectType);
                }

                // Динамические значения: вычисление пути
                ReferencePath referencePath = null;
                if (context.ExistParameterValue(changingAccess, ChangingAccessListObject.Fields.LinkPath))
                {
                    // If the parameter is not a ReferencePath, referencePath stays null and the
                    // static linkPath is tried later with TryParse, because linkPath is not
                    // cleared in this branch.
                    referencePath = context.GetParameterValue(changingAccess, ChangingAccessListObject.Fields.LinkPath) as ReferencePath;
                }
                else if (isDynamicReferenceAndTypePath)
                {
                    // This stops the static path from being used when the reference is dynamic.
                    linkPath = string.Empty;
                }

                // The default is false, which means existing rights are discarded before the new
                // ones are set.
                bool saveExistingAccess = context.GetValue(changingAccess, ChangingAccessListObject.Fields.UseExistAccess, false);
                
                List<ReferenceObject> changingAccessObjects = new();

                // Route objects are kept unless IsNotMatchObject rejects them for this reference
                // and type.
                foreach (ReferenceObject ro in referenceObjects.Where(ro => !EventHandlerHelper.IsNotMatchObject(referenceGuid, objectTypeGuid, ro)))
                {
                    // Был задан путь
                    if (referencePath is not null || ReferencePath.TryParse(linkPath, ro.Reference.Connection, out referencePath) && referencePath is not null)
                    {
                        // After a successful TryParse, referencePath is no longer null, so later
                        // route objects reuse the path parsed with the first object's connection
                        // and skip parsing.
                        ObjectValue objectValue = ro.GetObjectValue(referencePath);

                        // Не найден линк
                        if (objectValue == ObjectValue.Null)
                        {
                            // Тип задан
                            if (objectTypeGuid != Guid.Empty)
                            {
                                // A missing link is an error only when a type was resolved; with
                                // an empty type the route object is skipped.
                                throw new InvalidOperationException(string.Format(Resources.Strings.Texts.NoLinkPathExceptionFormat, objectTypeGuid, linkPath));
                            }

                            continue;
                        }
                        // Множество объектов
                        if (objectValue.IsCollection)
                        {
                            // Only ReferenceObjectValue entries of the collection are collected,
                            // and any other value kinds are ignored.
                            foreach (ReferenceObjectValue reference in ((ListObjectValueCollection)objectValue).Values.OfType<ReferenceObjectValue>())
                            {
                                changingAccessObjects.Add(reference.Object);
                            }
                        }
                        // Отдельный объект
                        if (objectValue.IsObject)
                        {
                            changingAccessObjects.Add(((ReferenceObjectValue)objectValue).Object);
                        }
                    }
                    else
                    {
                        // When there is no usable path, the route object itself is the target.
                        changingAccessObjects.Add(ro);
                    }
                }

                // The access entries are read once per item and applied to every collected object.
                AccessObject[] accesses = changingAccess.GetAccesses().ToArray();

                foreach (ReferenceObject changingAccessObject in changingAccessObjects)
                {
                    // Доступ на объект
                    if ((changingAccessObject.Reference.ParameterGroup.ReferenceInfo.Description.CheckAccess & AccessRightsMode.AccessEnabled) == AccessRightsMode.AccessEnabled)
                    {
                        // Objects whose reference does not have the AccessEnabled flag in
                        // CheckAccess are passed over without any change.
                        AccessManager manager = AccessManager.GetReferenceObjectAccess(changingAccessObject);
                        // Для объекта указана ссылка на наследование - сбросить их
                        if (manager.IsInherit)
                        {
                            // Turning off inheritance passes saveExistingAccess through. Without
                            // inheritance, explicit object rights are cleared only when they are
                            // not being kept.
                            manager.SetInherit(false, saveExistingAccess);
                        }
                        else if (!saveExistingAccess)
                        {
                            manager.Clear(Model.Access.AccessType.Object);
                        }

                        foreach (AccessObject access in accesses)
                        {
                            IEnumerable<UserReferenceObject> users = context.GetToManyValueForLinkToOne<UserReferenceObject>(access, AccessObject.Relations.Subject);
                            // Список должен быть не пустым
                            if (!users.Any())
                            {
                                // With no subjects, a single null subject is used so the entry is
                                // still applied once with a null user.
                                users = new UserReferenceObject[] { null };
                            }

                            foreach (UserReferenceObject subject in users)
                            {
                                Guid accessType;
                                // A copy is used because a group subject may be replaced with a
                                // user resolved by the process.
                                UserReferenceObject user = subject;

                                // Тип субъекта - группа
                                if (user?.IsUser == false)
                                {
                                    // Группа для "Автора"
                                    // На сервере идут дубликаты системных групп: 1-ая "Локально", 2-ая "Глобально"
                                    if (!context.GetValue(access, AccessObject.Fields.AsGroup, false) || user.Guid == WorkflowRole.Author)
                                    {
                                        // The group is resolved through the process when the entry
                                        // is not marked AsGroup, or when the group is the Author
                                        // role. If that yields null, the subject is skipped.
                                        user = data.Process.GetUser(user);
                                    }
                                    if (user == null)
                                    {
                                        continue;
                                    }
                                }

                                if (context.ExistParameterValue(access, AccessObject.Fields.Access))
                                {
                                    AccessGroup accessGroup = context.GetParameterValue(access, AccessObject.Fields.Access) as AccessGroup;
                                    // A parameter value that is not an AccessGroup yields
                                    // Guid.Empty, which never matches a group.
                                    accessType = accessGroup?.Guid ?? Guid.Empty;
                                }
                                else
                                {
                                    accessType = access.Access;
                                }

                                // Only non-temporary object-type groups can match. A GUID with no
                                // match sets nothing for this subject.
                                AccessGroup accessGroupForGuid = accessGroups.FirstOrDefault(ag => ag.Guid == accessType);
                                if (accessGroupForGuid != null)
                                {
                                    manager.Set(user, accessGroupForGuid, access.AccessDirectionMode);
                                }
                            }
                        }

                        // Save runs once per object, after all entries and subjects have been
                        // applied.
                        manager.Save();
                    }
                }
            }

            // The exit starts only after every item has been processed; an exception from a
            // missing link stops the exit from being reached.
            context.ExitBegin(data);
        }
        #endregion

        #region Обработчик события выхода из состояния "Изменение доступа"
        /// <summary>
        /// Метод-обработчик события выхода из состояния "Изменение доступа".
        /// </summary>
        /// <param name="context">Контекст события процесса.</param>
        /// <param name="data">Данные контекста выхода из состояния.</param>
        public void Exit(EventContext context, ExitStateContextData data)
        {
            // These updates run before Unregister and before the exit event is raised.
            UpdateLocalVariables();

            // Проставить следующие объекты
            SetNextObjects();

            UpdateComments();

            Unregister();

            // Генерация события выхода из состояния "Изменение доступа" 
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false))
            {
                // Завершить шаг
                return;
            }

            // Changes are applied only when the exit event returns true.
            ApplyChanges(data);

            // Following transitions comes last, after the changes have been applied.
            data.ActiveAction.GoTransitions(data);
        }
        #endregion
    }
}

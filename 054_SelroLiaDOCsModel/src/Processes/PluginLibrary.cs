/*
 * Wires the business-process plugin into the model's shared registries in one pass through
 * RegisterPlugin: exception handlers keyed by exception type, system event handlers, start-up
 * validation rules for CreateWorkflowContext, special-reference factories, context variables,
 * structure path types, XML-serializable types and mail fields. A static IsRegistered flag guards
 * the whole pass, so it runs once per process no matter how many PluginLibrary instances call it.
 * The registries are reached by name and never passed in, so their registrations are shared by
 * everything that uses those managers. The two visual-representation callbacks have empty bodies,
 * so creating a node or reference representation leaves it untouched.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros.Flowchart.Managers;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.Processes.ControlSettings;
using SelroLia.DOCs.Model.Processes.Dialogs.Serialization;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Processes.Macros.Path;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using static SelroLia.DOCs.Model.Processes.Mail.ProcessObjectAttachment;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.RecordControlCards.Mail;
using SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps;
using SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Collisions;
using SelroLia.DOCs.Model.References.Styles;
using SelroLia.DOCs.Model.References.Styles.ProcessMonitor;
using SelroLia.DOCs.Model.Search.Processes;
using SelroLia.DOCs.References.ProcedureDialogs;
using SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps;
using SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Conditions;

namespace SelroLia.DOCs.Model.Processes
{
    /// <summary>
    /// Представляет класс, реализующий интерфейс подключаемой РС «Бизнес-процессы».
    /// </summary>
    public class PluginLibrary : IPluginLibrary
    {
        /// <summary>
        /// Возвращает или задает признак того, что библиотека была зарегистрирована.
        /// </summary>
        public static bool IsRegistered { get; private set; }

        /// <summary>
        /// Регистрирует РС «Бизнес-процессы».
        /// </summary>
        public void RegisterPlugin()
        {
            // IsRegistered is static and not tied to an instance, so a second PluginLibrary object
            // calling RegisterPlugin sees the flag already raised by the first one.
            if (IsRegistered)
            {
                // Leaving early here skips every registration below, so the second and later calls
                // add nothing to any registry.
                return;
            }

            // The flag is raised before any registration runs. If a later call throws, the flag
            // stays true, and a retry returns at the guard above without finishing the remaining
            // steps.
            IsRegistered = true;

            // The culture is set before the registrations so that any culture-dependent work they
            // do uses the product culture. Only the calling thread is affected.
            ProductConfiguration.SetCurrentThreadCulture();

            #region Регистрация обработчиков исключений

            // Each exception type is paired with one handler instance created here. The key is the
            // exact Type object. How ExceptionManager treats subclasses of these types is decided
            // inside ExceptionManager.
            ExceptionManager.RegisterExceptionHandler(typeof(DurationException), new DurationExceptionHandler());
            ExceptionManager.RegisterExceptionHandler(typeof(GlobalDurationException), new GlobalDurationExceptionHandler());
            ExceptionManager.RegisterExceptionHandler(typeof(NoExecutorException), new NoExecutorExceptionHandler());
            ExceptionManager.RegisterExceptionHandler(typeof(NoSolutionException), new NoSolutionExceptionHandler());
            ExceptionManager.RegisterExceptionHandler(typeof(ProcessException), new ProcessExceptionHandler());
            // CustomException gets its own handler next to the five system exception kinds above,
            // so user-raised exceptions take their own handling path.
            ExceptionManager.RegisterExceptionHandler(typeof(CustomException), new CustomExceptionHandler());

            #endregion

            #region Регистрация обработчиков

            // Зарегистрируем обработчик системных событий.
            ProcessSystemEventHandlerProvider eventHandler = new ProcessSystemEventHandlerProvider();
            // The provider is filled with all twenty-seven element handlers, one for each kind of
            // process element (state, transition, agreement, splitter, macro and so on). Only then
            // is it handed to the catalog, so the catalog receives a provider that already holds
            // the complete set.
            eventHandler.RegisterEventHandler(new StateEventsHandler());
            eventHandler.RegisterEventHandler(new TransitionEventsHandler());
            eventHandler.RegisterEventHandler(new AgreementEventsHandler());
            eventHandler.RegisterEventHandler(new SummatorEventsHandler());
            eventHandler.RegisterEventHandler(new BeginEventsHandler());
            eventHandler.RegisterEventHandler(new DelayOfEventsHandler());
            eventHandler.RegisterEventHandler(new DelayToEventsHandler());
            eventHandler.RegisterEventHandler(new DeliveryEventsHandler());
            eventHandler.RegisterEventHandler(new EndEventsHandler());
            eventHandler.RegisterEventHandler(new ExceptionEventsHandler());
            eventHandler.RegisterEventHandler(new MacrosEventsHandler());
            eventHandler.RegisterEventHandler(new ParametrizationEventsHandler());
            eventHandler.RegisterEventHandler(new CreatingObjectEventsHandler());
            eventHandler.RegisterEventHandler(new ProcessInitiationEventsHandler());
            eventHandler.RegisterEventHandler(new SignEventsHandler());
            eventHandler.RegisterEventHandler(new SplitterEventsHandler());
            eventHandler.RegisterEventHandler(new StageChangingEventsHandler());
            eventHandler.RegisterEventHandler(new StandbyEventsHandler());
            eventHandler.RegisterEventHandler(new WorkEventsHandler());
            eventHandler.RegisterEventHandler(new WaitActionEventsHandler());
            eventHandler.RegisterEventHandler(new ConditionBranchingEventsHandler());
            eventHandler.RegisterEventHandler(new ComplexConditionBranchingEventsHandler());
            eventHandler.RegisterEventHandler(new ClientSideMacrosEventsHandler());
            eventHandler.RegisterEventHandler(new ChangingAccessEventsHandler());
            eventHandler.RegisterEventHandler(new TrackingObjectEventsHandler());
            eventHandler.RegisterEventHandler(new WaitNotificationEventsHandler());
            // This handler deals with events on procedure reference objects, not on a single
            // process element, yet it goes through the same provider.
            eventHandler.RegisterEventHandler(new BusinessProcedureReferenceObjectEventHandler());

            // The provider is registered as a single system event handler. WorkflowStarter and
            // WorkflowStateManager follow as two further, separate handlers, so the catalog holds
            // three process-related entries in total.
            ReferenceCatalog.RegisterSystemEventHandler(eventHandler);

            // Зарегистрируем обработчик старта бизнес-процесса.
            ReferenceCatalog.RegisterSystemEventHandler(new WorkflowStarter());

            // Зарегистрируем обработчик остановки и запуска бизнес-процесса.
            ReferenceCatalog.RegisterSystemEventHandler(new WorkflowStateManager());
            #endregion

            #region Регистрация множества правил для проверки при старте бизнес-процесса

            // The generic argument ties all twelve rules to CreateWorkflowContext, which is the
            // context checked when a business process starts. The order of the calls is the order
            // in which RulesManager receives them.
            RulesManager.RegisterRule<CreateWorkflowContext>(new ProcedureStatesParametersRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new ProcedureStateRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new ProcedureStructureRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new ObjectsStateRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new RoutingTableStructureRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new PredefinedExecutorsExistenceRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new UsedExecutorsExistenceRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new SetNecessityRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new NoSetEntriesRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new VariableSettingsRule());
            RulesManager.RegisterRule<CreateWorkflowContext>(new ProcedureEventHandlerRule());
            // The rule list ends with the exception-handling check. A new start-up rule for the
            // same context would be registered next to these with the same generic argument.
            RulesManager.RegisterRule<CreateWorkflowContext>(new ExceptionHandlingRule());

            #endregion

            #region Регистрация ссылок

            // Each special reference pairs a key with a Factory. The keys come in several kinds: a
            // reference GUID or id, a relation key of a reference object, or a parameter group.
            // This ExecutorsReference is written with its full namespace because another class of
            // the same name, for process-action executors, is registered a few lines below.
            ReferenceCatalog.RegisterSpecialReference(WorkflowReferenceObject.RelationKeys.RoleExecutors, new SelroLia.DOCs.Model.References.Processes.ExecutorsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ActiveActionsReference.ReferenceGuid, new ActiveActionsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProcessActionsReference.ReferenceId, new ProcessActionsReference.Factory());

            // This is the second ExecutorsReference, keyed by the executors relation of a state
            // process action rather than by the role executors of a workflow.
            ReferenceCatalog.RegisterSpecialReference(StateProcessActionReferenceObject.RelationKeys.Executors, new SelroLia.DOCs.Model.References.ProcessActions.Executors.ExecutorsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ExecutorReferenceObject.RelationKeys.Comments, new CommentsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProcessesReference.ReferenceGuid, new ProcessesReference.Factory());

            // Process comments are keyed by ProcessReferenceObject.Relations, while other objects
            // use RelationKeys or Groups. The key is taken from whatever member that object
            // exposes.
            ReferenceCatalog.RegisterSpecialReference(ProcessReferenceObject.Relations.Comments, new ProcessCommentReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProceduresReference.ReferenceGuid, new ProceduresReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProcedureReferenceObject.RelationKeys.ProcedureReferences, new ObjectConditionReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProcedureReferenceObject.RelationKeys.ProcedureStates, new StateReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProcedureReferenceObject.RelationKeys.ProcedureDecorations, new DecoratorReference.Factory());

            // From here on, several keys are Groups members of the element objects (state
            // branches, changed parameters, signs, messages and others). Each ties a group on that
            // element to the factory that builds its nested reference.
            ReferenceCatalog.RegisterSpecialReference(StateObject.Groups.Branches, new BranchReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ParametrizationObject.Groups.ChangedParameters, new ChangedParametersReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(CreatingObject.Groups.CreatingParameters, new CreatingParametersReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(SignObject.Groups.Signs, new SignsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(DeliveryObject.Groups.Messages, new StateMailsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProcessInitiationObject.Groups.TransitionStateMap, new TransitionStateMappingReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(StageChangingObject.Groups.ChangedStages, new ChangingStagesReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(StylesReference.ReferenceGuid, new StylesReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(AgreementObject.Groups.Solutions, new AgreementSolutionReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProcessReferenceObject.Groups.PredefinedExecutors, new PredefinedExecutorReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ChangingAccessObject.Groups.ChangingAccesses, new ChangingAccessListReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ChangingAccessListObject.Groups.Accesses, new AccessesReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(WorkObject.Groups.InitSolutions, new InitSolutionsReference.Factory());

            // This is written with its full namespace even though the namespace is already
            // imported, so the class it names is fixed regardless of other imported types.
            ReferenceCatalog.RegisterSpecialReference(SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.TypicalRolesMapsReference.ReferenceId, new SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.TypicalRolesMapsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(RuntimeRolesMapsReference.ReferenceId, new RuntimeRolesMapsReference.Factory());

            // Three different RolesReference classes are registered, for runtime roles maps,
            // typical roles maps and the standalone roles reference. Each is fully qualified to
            // tell them apart.
            ReferenceCatalog.RegisterSpecialReference(BaseRuntimeRolesMapsReferenceObject.RelationKeys.Roles, new SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Roles.RolesReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ComplexRuntimeRolesMapsReferenceObject.RelationKeys.Collisions, new MapCollisionsReference.Factory());

            // The typical roles map contributes two group keys, conditions here and roles just
            // below, each with its own factory.
            ReferenceCatalog.RegisterSpecialReference(TypicalRolesMapsReferenceObject.GroupKeys.Conditions, new RolesMapConditionsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(TypicalRolesMapsReferenceObject.GroupKeys.Roles, new SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Roles.RolesReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(SelroLia.DOCs.Model.References.Roles.RolesReference.ReferenceId, new SelroLia.DOCs.Model.References.Roles.RolesReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(ProcessAssignmentReferenceObject.RelationKeys.AssignmentExecutors, new AssignmentExecutorsReference.Factory());

            // This key is a system parameter group instead of a reference or relation, so
            // procedure dialogs are registered through the same catalog call as the references.
            ReferenceCatalog.RegisterSpecialReference(SystemParameterGroups.ProcedureDialogs, new ProcedureDialogsReference.Factory());

            ReferenceCatalog.RegisterSpecialReference(TrackingObject.Groups.TrackingParameters, new TrackingParametersReference.Factory());
            #endregion

            // The context variables are added to the single EmbedVariableManager instance, so they
            // become known to everything that uses that instance.
            EmbedVariableManager.Instance.AddVariables(ContextVariables.Variables);

            // StructurePathTypes registers itself through its own static method; this class passes
            // nothing to it.
            StructurePathTypes.Register();

            // The array is grouped into exception types, server-task actions, the data objects
            // those actions carry, event context data, the routing table and agreement solution,
            // mail and extended process data, and search/filter types. The manager receives them
            // all in one call. SystemException is written as Objects.Exceptions.SystemException
            // because the System import would otherwise make the plain name ambiguous with
            // System.SystemException. The partial path resolves against the enclosing
            // SelroLia.DOCs.Model.Processes namespace.
            XmlSerializerManager.RegisterTypes(new Type[]
            {
                typeof(RepositoryInnerTargetEditItemXMLData),
                typeof(SelroliaRepositoryVariableEditXMLData),

                typeof(NativeException),
                typeof(Objects.Exceptions.SystemException),
                typeof(SystemWarning),
                typeof(ExceptionWrapper),

                typeof(ChangeMailTaskAction),              
                typeof(ChangeAssignmentAction),               
                typeof(ChangeProcessActionAction),
                typeof(ChangeProcessAction),
                typeof(ExceptionTaskAction),
                typeof(ProcessCompleteAction),
                typeof(ProcessPauseAction),
                typeof(ProcessResumeAction),
                typeof(ProcessTerminateAction),
                typeof(RaiseEventTaskAction),                
                typeof(RegisterExecutorAction),
                typeof(RegisterObjectsAction),
                typeof(RegisterPredefinedExecutorAction),                
                typeof(ChangeActiveAction),
                typeof(RunProcessTaskAction),
                typeof(ProcessesTaskAction),

                typeof(ChangeMailActionData),               
                typeof(ChangeAssignmentActionData),
                typeof(ChangeProcessActionActionData),
                typeof(ChangeProcessActionData),
                typeof(ChangeProcessData),
                typeof(ProcessCompleteActionData),                
                typeof(RegisterExecutorActionData),                
                typeof(RegisterObjectsActionData),
                typeof(RegisterPredefinedExecutorActionData),

                typeof(ExceptionContextData),
                typeof(ExitStateContextData),
                typeof(BeforeExitUserStateContextData),
                typeof(ExitUserStateContextData),
                typeof(EnterAgreementStateContextData),
                typeof(ExitAgreementStateContextDataEx),
                typeof(AdministrativeExitStateContextData),
                typeof(ReplanExitStateContextData),
                typeof(ExitWaitActionContextData),
                typeof(ExitWaitNotificationContextData),
                typeof(ExitExceptionContextData),
                typeof(ExitProcessInitiationContextData),
                typeof(ProcessActionContextData),
                typeof(BusinessProcessContextData),
                typeof(EventContextData),
                typeof(RunProcessContextData),
                typeof(StateContextData),
                typeof(TransitionContextData),
                typeof(ProcessInitiationContextData),
                typeof(BaseStartingBusinessProcessContextData),
                typeof(StartingBusinessProcessContextData),
                typeof(BeforeCreatingTaskContextData),

                typeof(SerializableRoutingTableObject),
                typeof(AgreementSolution),

                typeof(ProcessMailData),
                typeof(ProcessMailTaskData),
                typeof (BaseExtendedData),
                typeof (ProcedureExtendedData),
                typeof (ProcessExtendedData),
                typeof (EventsData),
                typeof (VariablesData),
                typeof (DialogsData),
                typeof (VariablesTemplateCollection),
                typeof (ProcessObjectAttachmentData),
                
                typeof(DynamicType),
                typeof(FilterType),
                typeof(ProcessFilter),
                typeof(ObjectInfo),
                typeof(TaskComment),
                typeof(NextUserInfo),
            });

            #region Работа с уведомлениями

            // Eleven mail fields are registered with the server mail gateway. The first two are a
            // resolution check status and a task status. The other nine come from
            // ProcessMailTaskFields.
            ServerGateway.Mail.RegisterMailField(MailResolutionFields.CheckStatus);
            ServerGateway.Mail.RegisterMailField(MailTaskFields.Status);
            // Process, procedure and state are each registered twice, as an object field and as a
            // GUID field. Process status and the active-action and process-action GUIDs are added
            // once each, so a process mail task can be linked back to each of these.
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.Process);
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.ProcessStatus);
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.ProcessGuid);
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.Procedure);
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.ProcedureGuid);
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.ActiveActionGuid);
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.ProcessActionGuid);
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.State);
            ServerGateway.Mail.RegisterMailField(ProcessMailTaskFields.StateGuid);

            #endregion
        }

        /// <summary>
        /// Вызывается при создании нового объекта представления модели с узлом.
        /// </summary>
        /// <param name="VisualRepresentation">Создаваемый объект представления.</param>
        public void OnCreatingVisualRepresentation(IModelVisualRepresentation VisualRepresentation)
        {
        }

        /// <summary>
        /// Вызывается при создании нового объекта представления модели ссылки.
        /// </summary>
        /// <param name="reference">Ссылка, к которой прикрепляется представление.</param>
        /// <param name="VisualRepresentation">Создаваемый объект представления.</param>
        public void OnCreatingReferenceVisualRepresentation(SelroLia.DOCs.Model.References.Reference reference, IModelVisualRepresentation VisualRepresentation)
        {
        }
    }
}

/*
 * Builds a fixed set of process events once and hands them out filtered by the object a caller
 * holds. The static constructor runs in three phases. First it creates each public event from a
 * resource text, a fixed Guid and the class or state type key or keys it applies to, linking some
 * events to an already created BaseEvent. Then it registers one default macro provider type on
 * each event. Last it gathers all of them into _events. GetEvents and Find read only _events, so
 * an event left out of that array can be reached only through its public field.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.Processes;

namespace SelroLia.DOCs.Model.Processes.Events
{
    /// <summary>
    /// Being a static class, it holds no per-instance state. The runtime runs its static
    /// constructor once, before the first member is touched, so the first caller of any event field
    /// or method pays for building and registering every event.
    /// </summary>
    public static class ProcessEventsProvider
    {
        /// <summary>
        /// Holds the 34 public events, each once, in an order that differs from the field
        /// declarations; GetEvents returns its results in this array's order.
        /// </summary>
        private static readonly ProcessEvent[] _events;

        /// <summary>
        /// Each event field is assigned only in the static constructor. The arrays returned by
        /// GetEvents hold these same references, so a change made to an event through one path is
        /// seen through the others.
        /// </summary>
        public static readonly ProcessEvent StartProcessWizardEvent;
        public static readonly ProcessEvent BeginEditVariablesProcessWizardEvent;
        public static readonly ProcessEvent FinishProcessWizardEvent;
        public static readonly ProcessEvent EnterStartProcessEvent;
        public static readonly ProcessEvent StartProcessEvent;
        public static readonly ProcessEvent PauseProcessEvent;
        public static readonly ProcessEvent ResumeProcessEvent;
        public static readonly ProcessEvent FinishProcessEvent;
        public static readonly ProcessEvent TerminateProcessEvent;
        public static readonly ProcessEvent EnterStateEvent;
        public static readonly ProcessEvent EnterPlainStateEvent;
        public static readonly ProcessEvent EnterExceptionStateEvent;
        public static readonly ProcessEvent ExitStateEvent;
        public static readonly ProcessEvent EnterAgreementStateEvent;
        public static readonly ProcessEvent NoDecisionStateEvent;
        public static readonly ProcessEvent ExitAgreementStateEvent;
        public static readonly ProcessEvent ProcessInitiationEnterEvent;
        public static readonly ProcessEvent ProcessInitiationExitEvent;
        public static readonly ProcessEvent SummatorAddObjectsEvent;
        public static readonly ProcessEvent WaitActionAddObjectsEvent;
        public static readonly ProcessEvent WaitActionDoEvent;
        public static readonly ProcessEvent WorkExitStateEvent;
        public static readonly ProcessEvent CreatingObjectSavingEvent;
        public static readonly ProcessEvent ReplanExceptionEvent;
        public static readonly ProcessEvent BranchDoEvent;
        public static readonly ProcessEvent BeforeCreatingTaskEvent;
        public static readonly ProcessEvent TaskAcceptedEvent;
        public static readonly ProcessEvent BeforeMakeDecisionUIStateEvent;
        public static readonly ProcessEvent BeforeMakeDecisionUIBranchEvent;
        public static readonly ProcessEvent MakeDecisionUIStateEvent;
        public static readonly ProcessEvent MakeDecisionUIBranchEvent;
        public static readonly ProcessEvent MakeDecisionStateEvent;
        public static readonly ProcessEvent MakeDecisionBranchEvent;
        public static readonly ProcessEvent TaskCanceledEvent;

        /// <summary>
        /// Applicable state types for TaskAcceptedEvent; every key here also appears in
        /// _userDecisionStates.
        /// </summary>
        private static readonly Guid[] _acceptStates = new Guid[]
        {
            StateTypes.Keys.Work,
            StateTypes.Keys.Exception,
            StateTypes.Keys.ClientSideMacros
        };

        /// <summary>
        /// Used both as the applicable types of the two UI state decision events and as
        /// OwnerClassObjects of the three branch decision events. It is _userDecisionStates without
        /// Exception, ClientSideMacros and ProcessInitiation.
        /// </summary>
        private static readonly Guid[] _decisionStates = new Guid[]
        {
            StateTypes.Keys.Work,
            StateTypes.Keys.Agreement,
            StateTypes.Keys.WaitAction,
            StateTypes.Keys.WaitNotification
        };

        /// <summary>
        /// Applicable state types for BeforeCreatingTaskEvent, the widest of the state lists here.
        /// </summary>
        private static readonly Guid[] _userDecisionStates = new Guid[]
        {
            StateTypes.Keys.Work,
            StateTypes.Keys.Agreement,
            StateTypes.Keys.WaitAction,
            StateTypes.Keys.Exception,
            StateTypes.Keys.ClientSideMacros,
            StateTypes.Keys.ProcessInitiation,
            StateTypes.Keys.WaitNotification
        };

        /// <summary>
        /// Passed as IgnoredClassObjects of EnterStateEvent. It equals _beginPlainStates plus
        /// ProcessInitiation, Agreement and Exception, each of which has its own enter event, while
        /// the nine plain types get EnterPlainStateEvent. Adding a state type here without giving
        /// it another enter event would take it out of every enter event listed in this class.
        /// </summary>
        private static readonly Guid[] _beginStates = new Guid[]
        {
            StateTypes.Keys.ProcessInitiation,
            StateTypes.Keys.Agreement,
            StateTypes.Keys.Exception,
            StateTypes.Keys.Begin,
            StateTypes.Keys.ChangingAccess,
            StateTypes.Keys.Delivery,
            StateTypes.Keys.Macros,
            StateTypes.Keys.Parametrization,
            StateTypes.Keys.Sign,
            StateTypes.Keys.Splitter,
            StateTypes.Keys.StageChanging,
            StateTypes.Keys.CreatingObject
        };

        /// <summary>
        /// The nine types that EnterPlainStateEvent applies to; keep it equal to the tail of
        /// _beginStates so each ignored type stays covered.
        /// </summary>
        private static readonly Guid[] _beginPlainStates = new Guid[]
        {
            StateTypes.Keys.Begin,
            StateTypes.Keys.ChangingAccess,
            StateTypes.Keys.Delivery,
            StateTypes.Keys.Macros,
            StateTypes.Keys.Parametrization,
            StateTypes.Keys.Sign,
            StateTypes.Keys.Splitter,
            StateTypes.Keys.StageChanging,
            StateTypes.Keys.CreatingObject
        };

        /// <summary>
        /// The Guid array fields above are static field initializers, which the language runs
        /// before this body, so they are already filled when the events below read them. Inside the
        /// body the order matters: an event used as a BaseEvent must be assigned before the event
        /// that links to it, because an unassigned static readonly reference still reads as null.
        /// </summary>
        static ProcessEventsProvider()
        {
            // The four wizard events are UIProcessEvent instances, while the five lifecycle events
            // after them are plain ProcessEvent instances; all nine apply to
            // ProceduresClasses.Procedure.
            StartProcessWizardEvent = new UIProcessEvent(
                Resources.Strings.Texts.StartProcessWizardEventName, new Guid("97B27F14-E87E-4DD4-A115-53FF541989C7"), ProceduresClasses.Procedure);
            BeginEditVariablesProcessWizardEvent = new UIProcessEvent(
                Resources.Strings.Texts.BeginSetParametersInProcessWizardEventName, new Guid("A5120D9C-EA30-40D8-A6D3-A4E596FCD150"), ProceduresClasses.Procedure);
            FinishProcessWizardEvent = new UIProcessEvent(
                Resources.Strings.Texts.FinishSetParametersInProcessWizardEventName, new Guid("BB233E55-3CC0-4EE3-AED6-15A5BAAE9954"), ProceduresClasses.Procedure);
            EnterStartProcessEvent = new UIProcessEvent(
                Resources.Strings.Texts.EnterStartProcessEventName, new Guid("019C1EED-ABC2-4047-9348-BC520A0378EB"), ProceduresClasses.Procedure);
            StartProcessEvent = new ProcessEvent(
                Resources.Strings.Texts.StartProcessEventName, new Guid("1FB10625-9BD6-48B0-BBBF-CBF1D4E520DC"), ProceduresClasses.Procedure);
            PauseProcessEvent = new ProcessEvent(
                Resources.Strings.Texts.PauseProcessEventName, new Guid("1A39C94C-6463-4A3F-B837-A479F14457FE"), ProceduresClasses.Procedure);
            ResumeProcessEvent = new ProcessEvent(
                Resources.Strings.Texts.ResumeProcessEventName, new Guid("AA6BA85F-30E5-43AB-B4D9-94F337FFD34F"), ProceduresClasses.Procedure);
            FinishProcessEvent = new ProcessEvent(
                Resources.Strings.Texts.FinishProcessEventName, new Guid("CE5910F8-EEA9-4F7B-AD53-2011B753071F"), ProceduresClasses.Procedure);
            TerminateProcessEvent = new ProcessEvent(
                Resources.Strings.Texts.TerminateProcessEventName, new Guid("8FDE9C6F-CD9A-4E0C-AB7A-8B09146E9982"), ProceduresClasses.Procedure);
            // Applies to the generic State key but ignores every type in _beginStates, which
            // leaves those types to the dedicated enter events that follow.
            EnterStateEvent = new ProcessEvent(
                Resources.Strings.Texts.BeginningOfExecutionStateText, new Guid("282BF8E5-2D5B-4986-860A-B48E4909AD6B"), 
                StateTypes.Keys.State) { IgnoredClassObjects = _beginStates };
            // Uses the overload that takes an array of keys. BaseEvent reads EnterStateEvent,
            // which is set just above; moving this statement earlier would store null.
            EnterPlainStateEvent = new ProcessEvent(
                Resources.Strings.Texts.BeginningOfExecutionStateText, new Guid("1CF725BC-2C0D-44F0-98AA-9F3D7C691019"), 
                _beginPlainStates) { BaseEvent = EnterStateEvent };
            // Shares its display text with the two enter events above; only the Guid tells them
            // apart, and the Guid is what Find matches on.
            EnterExceptionStateEvent = new ProcessEvent(
                Resources.Strings.Texts.BeginningOfExecutionStateText, new Guid("2C3376D8-66AB-4571-9F4C-F8D23ECE75F9"),
                StateTypes.Keys.Exception) { BaseEvent = EnterStateEvent };
            // Ignores ProcessInitiation, Work and Agreement, the three types that get their own
            // exit events: ProcessInitiationExitEvent, WorkExitStateEvent and
            // ExitAgreementStateEvent.
            ExitStateEvent = new ProcessEvent(
                Resources.Strings.Texts.CompletionOfExecutionStateText, new Guid("6E270B92-540F-4531-996E-67B77EDC7F86"),
                StateTypes.Keys.State) { IgnoredClassObjects = new Guid[]
                {
                    StateTypes.Keys.ProcessInitiation,
                    StateTypes.Keys.Work,
                    StateTypes.Keys.Agreement
                } };
            // Agreement states get four state-level events: this enter event,
            // NoDecisionStateEvent, ExitAgreementStateEvent and MakeDecisionStateEvent.
            EnterAgreementStateEvent = new ProcessEvent(
                Resources.Strings.Texts.BeginningOfExecutionStateText, new Guid("2D732F79-F0EC-4B57-B11A-D2A756345171"),
                StateTypes.Keys.Agreement);
            NoDecisionStateEvent = new ProcessEvent(
                Resources.Strings.Texts.UsersWereNotAbleToMakeDecisionText, new Guid("6E40056F-1DBE-4644-8EE8-7D394FDBA904"),
                StateTypes.Keys.Agreement);
            ExitAgreementStateEvent = new ProcessEvent(
                Resources.Strings.Texts.CompletionOfExecutionStateText, new Guid("8A568412-F422-4235-B031-991BE742F6E7"),
                StateTypes.Keys.Agreement);
            ProcessInitiationEnterEvent = new ProcessEvent(
                Resources.Strings.Texts.BeginningOfExecutionStateText, new Guid("BDBECA32-B9ED-4330-B7ED-186DECED95B2"),
                StateTypes.Keys.ProcessInitiation);
            ProcessInitiationExitEvent = new ProcessEvent(
                Resources.Strings.Texts.CompletionOfExecutionStateText, new Guid("DA916D12-9D5B-4629-B9F0-D1293DB305D2"),
                StateTypes.Keys.ProcessInitiation);
            // The summator add event and the wait action add event share a text and, further down,
            // a macro provider type; their Guids and state keys differ.
            SummatorAddObjectsEvent = new ProcessEvent(
                Resources.Strings.Texts.AddingObjectsText, new Guid("4A91BEF1-09FB-4914-BDB4-3CF9F0F7FFCF"),
                StateTypes.Keys.Summator);
            WaitActionAddObjectsEvent = new ProcessEvent(
                Resources.Strings.Texts.AddingObjectsText, new Guid("58827A20-EDD4-4FBD-9E6D-9FE90DFE44EA"),
                StateTypes.Keys.WaitAction);
            WaitActionDoEvent = new ProcessEvent(
                Resources.Strings.Texts.UserHasPerformedActionText, new Guid("04514632-BB28-4457-A432-DA4DE55FA218"),
                StateTypes.Keys.WaitAction);
            // Links to ExitStateEvent as its BaseEvent, even though ExitStateEvent lists Work
            // among its ignored types.
            WorkExitStateEvent = new ProcessEvent(
                Resources.Strings.Texts.CompletionOfExecutionStateText, new Guid("0981BA0D-C3C7-478D-91A0-A70CA29CF1AD"),
                StateTypes.Keys.Work) { BaseEvent = ExitStateEvent };
            // The name text comes from SelroLia.DOCs.Resources, not from the Resources namespace
            // the other events resolve to from this namespace.
            CreatingObjectSavingEvent = new ProcessEvent(
                SelroLia.DOCs.Resources.Strings.Texts.ObjectSavingEventName, new Guid("5719F6FF-96F4-4D8D-8656-22D858D8F2E7"),
                StateTypes.Keys.CreatingObject);
            ReplanExceptionEvent = new ProcessEvent(
                Resources.Strings.Texts.ReplanEvent, new Guid("F28BC00C-E959-4302-A579-7E94C2920624"),
                StateTypes.Keys.Exception);
            BranchDoEvent = new ProcessEvent(
                Resources.Strings.Texts.TransitionText, new Guid("2A7241EF-4EE7-44F5-AB52-22F03C2021B6"),
                BranchClasses.Branch);
            // BeforeCreatingTaskEvent uses all seven user decision types, while TaskAcceptedEvent
            // uses the three accept types and TaskCanceledEvent uses Work alone.
            BeforeCreatingTaskEvent = new ProcessEvent(
                Resources.Strings.Texts.BeforeCreatingTaskText, new Guid("4A9C0B16-B5E6-48AA-A7B0-D65C00B7B59D"),
                _userDecisionStates);
            TaskAcceptedEvent = new ProcessEvent(
                Resources.Strings.Texts.UserHasAcceptedTaskText, new Guid("61D2B061-DA1A-4D16-BC95-EF3081E275AE"),
                _acceptStates);
            // The UI decision events for states take their types from _decisionStates; the UI
            // branch events below point back at them through BaseEvent.
            BeforeMakeDecisionUIStateEvent = new UIProcessEvent(
                Resources.Strings.Texts.BeforeUserDecidedUIText, new Guid("459E2998-233D-4764-8321-50763CBC3CE5"),
                _decisionStates);
            // Applies to branches, with OwnerClassObjects limited to _decisionStates, and takes
            // the state-level event just above as its BaseEvent; MakeDecisionUIBranchEvent repeats
            // this pattern.
            BeforeMakeDecisionUIBranchEvent = new UIProcessEvent(
                Resources.Strings.Texts.BeforeUserDecidedUIText, new Guid("79B3D911-2F54-4C1D-ACAF-E75C95D51B0A"),
                BranchClasses.Branch) { OwnerClassObjects = _decisionStates, BaseEvent = BeforeMakeDecisionUIStateEvent };
            MakeDecisionUIStateEvent = new UIProcessEvent(
                Resources.Strings.Texts.UserDecidedUIText, new Guid("E9688995-5A4A-4909-A6C8-A5B5E0D083E5"),
                _decisionStates);
            MakeDecisionUIBranchEvent = new UIProcessEvent(
                Resources.Strings.Texts.UserDecidedUIText, new Guid("08847CD6-7521-48F7-949E-FDC4F49ECF3A"),
                BranchClasses.Branch) { OwnerClassObjects = _decisionStates, BaseEvent = MakeDecisionUIStateEvent };
            // Applies to Agreement only, yet its branch counterpart below lists all of
            // _decisionStates as owners.
            MakeDecisionStateEvent = new ProcessEvent(
                Resources.Strings.Texts.UserDecidedText, new Guid("CDAFF6DB-0BBA-4108-BAD1-28085D2E48E4"),
                StateTypes.Keys.Agreement);
            MakeDecisionBranchEvent = new ProcessEvent(
                Resources.Strings.Texts.UserDecidedText, new Guid("E8A1B429-3467-4756-9EAD-8403678D3BD1"),
                BranchClasses.Branch) { OwnerClassObjects = _decisionStates, BaseEvent = MakeDecisionStateEvent };
            TaskCanceledEvent = new ProcessEvent(
                Resources.Strings.Texts.UserCancelledTaskText, new Guid("3AB9AC77-DAC7-40E3-988F-6CA0AC31482E"),
                StateTypes.Keys.Work);

            // Стартовые процедуры и вариабли процесса
            StartProcessWizardEvent.RegisterEventDefaultMacroProvider<StartingBusinessProcessMacroProvider>();
            // Each of the 34 events receives exactly one default provider registration below.
            // Providers are registered before _events is built, but on the same instances, so
            // GetEvents and Find return events that already carry them.
            BeginEditVariablesProcessWizardEvent.RegisterEventDefaultMacroProvider<StartingBusinessProcessMacroProvider>();
            FinishProcessWizardEvent.RegisterEventDefaultMacroProvider<StartingBusinessProcessMacroProvider>();
            EnterStartProcessEvent.RegisterEventDefaultMacroProvider<StartingBusinessProcessMacroProvider>();

            // Старт и пауза процесса
            StartProcessEvent.RegisterEventDefaultMacroProvider<BusinessProcessMacroProvider>();
            PauseProcessEvent.RegisterEventDefaultMacroProvider<BusinessProcessMacroProvider>();
            ResumeProcessEvent.RegisterEventDefaultMacroProvider<BusinessProcessMacroProvider>();
            FinishProcessEvent.RegisterEventDefaultMacroProvider<BusinessProcessMacroProvider>();
            TerminateProcessEvent.RegisterEventDefaultMacroProvider<BusinessProcessMacroProvider>();

            // Выход из состояния
            ExitStateEvent.RegisterEventDefaultMacroProvider<ExitStateMacroProvider>();

            // Пользователь решение
            BeforeMakeDecisionUIStateEvent.RegisterEventDefaultMacroProvider<BeforeExitUserStateMacroProvider>();
            // The UI and non-UI state decision events share ExitUserStateMacroProvider, while the
            // earlier UI event gets BeforeExitUserStateMacroProvider.
            MakeDecisionUIStateEvent.RegisterEventDefaultMacroProvider<ExitUserStateMacroProvider>();
            MakeDecisionStateEvent.RegisterEventDefaultMacroProvider<ExitUserStateMacroProvider>();

            // Согласование
            NoDecisionStateEvent.RegisterEventDefaultMacroProvider<NoDecisionAgreementStateMacroProvider>();
            EnterAgreementStateEvent.RegisterEventDefaultMacroProvider<EnterAgreementStateMacroProvider>();
            ExitAgreementStateEvent.RegisterEventDefaultMacroProvider<ExitAgreementStateMacroProvider>();

            // Инициация процесса
            ProcessInitiationExitEvent.RegisterEventDefaultMacroProvider<ExitProcessInitiationMacroProvider>();
            ProcessInitiationEnterEvent.RegisterEventDefaultMacroProvider<ProsessInitiationMacroProvider>();

            // Состояние работы
            WorkExitStateEvent.RegisterEventDefaultMacroProvider<ExitWorkStateMacroProvider>();

            // Пользователь действия
            TaskCanceledEvent.RegisterEventDefaultMacroProvider<CancelTaskMacroProvider>();

            // Состояние
            EnterStateEvent.RegisterEventDefaultMacroProvider<StateMacroProvider>();
            // EnterStateEvent and EnterPlainStateEvent get different provider types even though
            // the second links to the first as its base.
            EnterPlainStateEvent.RegisterEventDefaultMacroProvider<EnterPlainStateMacroProvider>();

            // Состояние ошибки
            EnterExceptionStateEvent.RegisterEventDefaultMacroProvider<EnterExceptionStateMacroProvider>();
            // StateMacroProvider is also registered for the summator and wait action add events
            // below, so it is shared by three events in total.
            ReplanExceptionEvent.RegisterEventDefaultMacroProvider<ReplanMacroProvider>();

            // Состояние сумматор
            SummatorAddObjectsEvent.RegisterEventDefaultMacroProvider<StateMacroProvider>();

            // Состояние ожидания действия
            WaitActionAddObjectsEvent.RegisterEventDefaultMacroProvider<StateMacroProvider>();

            // Создание объекта
            CreatingObjectSavingEvent.RegisterEventDefaultMacroProvider<CreatingObjectSavingMacroProvider>();

            // Принятие
            BeforeCreatingTaskEvent.RegisterEventDefaultMacroProvider<BeforeCreatingTaskMacroProvider>();
            // The registration goes to TaskAcceptedEvent, whose applicable types are the three in
            // _acceptStates.
            TaskAcceptedEvent.RegisterEventDefaultMacroProvider<RegisterExecutorMacroProvider>();

            // Состояние ожидания
            WaitActionDoEvent.RegisterEventDefaultMacroProvider<ExitWaitStateMacroProvider>();

            // Переход
            BranchDoEvent.RegisterEventDefaultMacroProvider<DoBranchMacroProvider>();
            // The UI and non-UI branch decision events share UserMakeDecisionBranchMacroProvider,
            // while the before-decision branch event has its own provider type.
            BeforeMakeDecisionUIBranchEvent.RegisterEventDefaultMacroProvider<BeforeUserMakeDecisionBranchMacroProvider>();
            MakeDecisionBranchEvent.RegisterEventDefaultMacroProvider<UserMakeDecisionBranchMacroProvider>();
            MakeDecisionUIBranchEvent.RegisterEventDefaultMacroProvider<UserMakeDecisionBranchMacroProvider>();

            // Assigned last, after every event exists and carries its provider. The order runs
            // from wizard and lifecycle events through enter, task and decision events to exit and
            // branch events. A new event must be added here as well as declared above, or
            // GetEvents and Find will not see it.
            _events = new ProcessEvent[]
            {
                StartProcessWizardEvent,
                BeginEditVariablesProcessWizardEvent,
                FinishProcessWizardEvent,
                EnterStartProcessEvent,
                StartProcessEvent,
                PauseProcessEvent,
                ResumeProcessEvent,
                FinishProcessEvent,
                TerminateProcessEvent,
                EnterStateEvent,
                EnterPlainStateEvent,
                EnterExceptionStateEvent,
                EnterAgreementStateEvent,
                ProcessInitiationEnterEvent,
                SummatorAddObjectsEvent,
                WaitActionAddObjectsEvent,
                WaitActionDoEvent,
                BeforeCreatingTaskEvent,
                TaskAcceptedEvent,
                BeforeMakeDecisionUIStateEvent,
                MakeDecisionUIStateEvent,
                MakeDecisionStateEvent,
                TaskCanceledEvent,
                NoDecisionStateEvent,
                CreatingObjectSavingEvent,
                ReplanExceptionEvent,
                ProcessInitiationExitEvent,
                ExitStateEvent,
                WorkExitStateEvent,
                ExitAgreementStateEvent,
                BranchDoEvent,
                BeforeMakeDecisionUIBranchEvent,
                MakeDecisionUIBranchEvent,
                MakeDecisionBranchEvent
            };
        }

        /// <summary>
        /// Runs IsAllow on each of the 34 events and collects the accepted ones in _events order
        /// into a new array. The result may be empty, and a caller may reorder or resize it without
        /// touching _events, although its elements are the shared instances.
        /// </summary>
        public static ProcessEvent[] GetEvents(ReferenceObject referenceObject)
        {
            // Rejects null before any IsAllow call runs.
            if (referenceObject == null)
                throw new ArgumentNullException("referenceObject");

            return _events.Where(e => e.IsAllow(referenceObject)).ToArray();
        }

        /// <summary>
        /// Gives a linear search over the 34 events and returns the first whose Guid equals the
        /// argument, or null when none does.
        /// </summary>
        internal static ProcessEvent Find(Guid eventGuid)
        {
            // An empty Guid returns null at once without scanning.
            if (eventGuid != Guid.Empty)
                return _events.FirstOrDefault(e => e.Guid == eventGuid);

            return null;
        }
    }
}

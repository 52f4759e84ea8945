/*
 * Resolves, from a workflow activity context, the event context that triggered a macro and the
 * process macro provider that fits that event. GetEventContext unwraps the macro context returned
 * by GetMacroContext, and the public methods build on it. GetProcessMacroProvider hands
 * GetProvider a factory that picks a provider implementation from the exact runtime type of the
 * event data and, for some data types, the requested provider type. A null activity context
 * throws; a macro context that is not an EventContext yields null instead.
 */
using System;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Macros.Processes;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Extensions
{
    /// <summary>
    /// Расширения для контекста активности.
    /// </summary>
    public static class ActivityContextExtensions
    {
        #region Методы

        /// <summary>
        /// Получает контекст события, вызвавшего макрос.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Контекст события, вызвавшего макрос.</returns>
        public static EventContext GetEventContext(this ActivityContext context)
        {
            // The other public methods depend on this guard, so a null context always ends in
            // ArgumentNullException and never in null.
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // A macro context of any other kind, or a null one, gives null here, so callers must
            // handle a missing event context.
            if (!(context.GetMacroContext() is EventContext result))
                return null;

            return result;
        }

        /// <summary>
        /// Получает данные контекста действия с процессами, вызвавшего макрос.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Данные контекста действия с процессами, вызвавшего макрос.</returns>
        public static ProcessActionContextData GetEventProcessActionData(this ActivityContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (!(context.GetMacroContext() is EventContext eventContext))
                return null;

            EventContextData contextData = eventContext.Data;

            // Action data can arrive directly or wrapped in RegisterExecutorActionData, whose
            // SubData is returned instead; every other data kind gives null.
            if (contextData is ProcessActionContextData result)
                return result;

            if (contextData is RegisterExecutorActionData taskActionContextData)
                return taskActionContextData.SubData;

            return null;
        }

        /// <summary>
        /// Получает провайдер макросов процессов.
        /// </summary>
        /// <typeparam name="T">Тип провайдера макросов процессов. Может быть <see cref="ProcessMacroProvider"/>, либо потомком <see cref="ProcessMacroProvider"/>.</typeparam>
        /// <param name="context">Контекст.</param>
        /// <returns>Провайдер макросов процессов.</returns>
        public static T GetProcessMacroProvider<T>(this ActivityContext context)
            where T : ProcessMacroProvider
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            EventContext eventContext = context.GetEventContext();

            // Without an event context, GetProvider is never called, so no provider is created.
            if (eventContext == null)
                return null;

            // The factory reads the data type from the captured event context only when
            // GetProvider invokes it.
            return context.GetProvider(() =>
            {
                Type dataType = eventContext.Data.GetType();
                return GetProcessMacroProvider<T>(eventContext, dataType);
            });
        }

        #endregion

        #region Закрытые методы

        /// <summary>
        /// Matching uses exact type equality, not `is`, so a data type derived from a listed one
        /// does not reach that branch unless it is listed itself. Types that match no branch end at
        /// null.
        /// </summary>
        private static T GetProcessMacroProvider<T>(EventContext context, Type dataType) 
            where T : ProcessMacroProvider
        {
            // The requested type is consulted only where several implementations share one data
            // type, and it too is compared exactly.
            Type typeT = typeof(T);

            // Each result is cast with `as T`, so if the chosen implementation is not a T, for
            // example a caller asks for a provider type unrelated to the event, the method returns
            // null rather than throwing.
            if (dataType == typeof(EventContextData))
                return new ProcessMacroProviderImpl(context) as T;

            if (dataType == typeof(BusinessProcessContextData))
                return new BusinessProcessMacroProviderImpl(context) as T;

            if (dataType == typeof(TransitionContextData))
                return new DoBranchMacroProviderImpl(context) as T;

            if (dataType == typeof(BeforeCreatingTaskContextData))
                return new BeforeCreatingTaskMacroProviderImpl(context) as T;

            if (dataType == typeof(CreatingObjectSavingContextData))
                return new CreatingObjectSavingMacroProviderImpl(context) as T;

            if (dataType == typeof(RegisterExecutorActionData))
            {
                // With RegisterExecutorActionData data, asking for CancelTaskMacroProvider or
                // RegisterExecutorMacroProvider selects those implementations; any other T falls
                // through to the general executor task provider.
                if (typeT == typeof(CancelTaskMacroProvider))
                    return new CancelTaskMacroProviderImpl(context) as T;

                if (typeT == typeof(RegisterExecutorMacroProvider))
                    return new RegisterExecutorMacroProviderImpl(context) as T;

                return new ExecutorTaskActionMacroProviderImpl(context) as T;
            }

            if (dataType == typeof(ReplanContextData))
                return new ReplanMacroProviderImpl(context) as T;

            if (dataType == typeof(StateContextData))
            {
                // StateContextData data serves several providers; a T that matches none of the
                // three listed types gets the plain state provider.
                if (typeT == typeof(ConditionBranchingObjectMacroProvider))
                    return new ConditionBranchingObjectMacroProviderImpl(context) as T;

                if (typeT == typeof(EnterPlainStateMacroProvider))
                    return new EnterPlainStateMacroProviderImpl(context) as T;

                if (typeT == typeof(EnterExceptionStateMacroProvider))
                    return new EnterExceptionStateMacroProviderImpl(context) as T;

                return new StateMacroProviderImpl(context) as T;
            }

            if (dataType == typeof(StartingBusinessProcessContextData))
                return new StartingBusinessProcessMacroProviderImpl(context) as T;

            if (dataType == typeof(BaseStartingBusinessProcessContextData))
                return new BaseStartingBusinessProcessMacroProviderImpl(context) as T;

            if (dataType == typeof(ProcessInitiationContextData))
                return new ProsessInitiationMacroProviderImpl(context) as T;

            if (dataType == typeof(EnterAgreementStateContextData))
                return new EnterAgreementStateMacroProviderImpl(context) as T;

            if (dataType == typeof(BeforeExitUserStateContextData))
                return new BeforeExitUserStateMacroProviderImpl(context) as T;

            if (dataType == typeof(ExitUserStateContextData))
            {
                // Exit from a user state yields the work-state provider only when exactly
                // ExitWorkStateMacroProvider is asked for.
                if (typeT == typeof(ExitWorkStateMacroProvider))
                    return new ExitWorkStateMacroProviderImpl(context) as T;

                return new ExitUserStateMacroProviderImpl(context) as T;
            }

            if (dataType == typeof(ExitStateContextData))
            {
                // For ExitStateContextData, only a request for
                // NoDecisionAgreementStateMacroProvider picks that implementation; otherwise the
                // general exit provider is used.
                if (typeT == typeof(NoDecisionAgreementStateMacroProvider))
                    return new NoDecisionAgreementStateMacroProviderImpl(context) as T;

                return new ExitStateMacroProviderImpl(context) as T;
            }

            if (dataType == typeof(ExitAgreementStateContextDataEx))
                return new ExitAgreementStateMacroProviderImpl(context) as T;

            if (dataType == typeof(ExitProcessInitiationContextData))
                return new ExitProcessInitiationMacroProviderImpl(context) as T;

            if (dataType == typeof(ExitWaitActionContextData))
                return new ExitWaitStateMacroProviderImpl(context) as T;

            if (dataType == typeof(ExitWaitNotificationContextData))
                return new ExitWaitNotificationMacroProviderImpl(context) as T;

            // Any data type not listed above, including new ones, gets no provider.
            return null;
        }

        #endregion

        #region Внутренние методы

        /// <summary>
        /// Returns null both when no event context exists and when its data is not a T; a null
        /// activity context still throws through GetEventContext.
        /// </summary>
        internal static T GetContextData<T>(this ActivityContext context)
            where T : EventContextData
        {
            EventContext eventContext = context.GetEventContext();

            if (eventContext == null)
                return null;

            return eventContext.Data as T;
        }

        #endregion
    }
}

/*
 * Extension methods on System.Activities.ActivityContext that let workflow activities read and
 * change macro data for the current process event. Each getter pulls a macro provider through
 * GetProcessMacroProvider, or raw context data through GetContextData, and returns one property
 * from it. Where a provider offers both English-named and Cyrillic-named properties,
 * AccessorManager.Culture decides which is read. Several methods first check the runtime type of
 * the event context data to pick the provider. A missing provider or data object gives null, or
 * for value types a fixed default such as DateTime.MinValue, -1 or false, instead of an exception.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Processes;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;

namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions
{
    public static class ProcessMacroProviderAccessorExtensions
    {
        #region ProcessMacroProvider

        /// <summary>
        /// Returns null when no ProcessMacroProvider is available for this activity context.
        /// </summary>
        public static ObjectAccessor GetCurrentProcess(this System.Activities.ActivityContext context)
        {
            var instance = context.GetProcessMacroProvider<ProcessMacroProvider>();
            if (instance == null)
                return null;
            // Only Language.EN selects the English-named property; every other culture value reads
            // the Cyrillic-named counterpart.
            return AccessorManager.Culture == Language.EN ? instance.CurrentProcess : instance.ТекущийПроцесс;
        }

        #endregion

        #region ProcessMacroProvider

        /// <summary>
        /// Uses the same ProcessMacroProvider lookup as GetCurrentProcess and returns the workflow
        /// author accessor, or null without a provider.
        /// </summary>
        public static ObjectAccessor GetWorkflowAuthor(this System.Activities.ActivityContext context)
        {
            var instance = context.GetProcessMacroProvider<ProcessMacroProvider>();
            if (instance == null)
                return null;
            return AccessorManager.Culture == Language.EN ? instance.WorkflowAuthor : instance.АвторБизнесПроцесса;
        }

        #endregion

        #region ProcessActionMacroProvider

        /// <summary>
        /// Reads from ProcessActionMacroProvider, as do the next three methods; each returns null
        /// if that provider is absent.
        /// </summary>
        public static ObjectAccessor GetCurrentActiveAction(this System.Activities.ActivityContext context)
        {
            var instance = context.GetProcessMacroProvider<ProcessActionMacroProvider>();
            if (instance == null)
                return null;
            return AccessorManager.Culture == Language.EN ? instance.CurrentActiveAction : instance.ТекущееДействиеПроцесса;
        }

        /// <summary>
        /// Returns the single attached object; GetAttachedObjects returns the whole collection.
        /// </summary>
        public static ObjectAccessor GetAttachedObject(this System.Activities.ActivityContext context)
        {
            var instance = context.GetProcessMacroProvider<ProcessActionMacroProvider>();
            if (instance == null)
                return null;
            return AccessorManager.Culture == Language.EN ? instance.Object : instance.Объект;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when no ProcessActionMacroProvider exists, so
        /// callers must check before enumerating.
        /// </summary>
        public static IEnumerable<ObjectAccessor> GetAttachedObjects(this System.Activities.ActivityContext context)
        {
            var instance = context.GetProcessMacroProvider<ProcessActionMacroProvider>();
            if (instance == null)
                return null;
            return AccessorManager.Culture == Language.EN ? instance.Objects : instance.Объекты;
        }

        /// <summary>
        /// Returns the appendant objects, or null without a provider; IncludeAppendantObjects adds
        /// to this set.
        /// </summary>
        public static IEnumerable<ObjectAccessor> GetAppendantObjects(this System.Activities.ActivityContext context)
        {
            var instance = context.GetProcessMacroProvider<ProcessActionMacroProvider>();
            if (instance == null)
                return null;
            return AccessorManager.Culture == Language.EN ? instance.AppendantObjects : instance.ВспомогательныеОбъекты;
        }

        #endregion

        #region BusinessProcessMacroProvider

        /// <summary>
        /// Null-conditional access: a missing BusinessProcessMacroProvider yields null instead of
        /// throwing.
        /// </summary>
        public static ProcessVariableAccessor GetVariables(this System.Activities.ActivityContext context)
        {
            return context.GetProcessMacroProvider<BusinessProcessMacroProvider>()?.Variables;
        }

        #endregion

        #region ProsessInitiationMacroProvider

        /// <summary>
        /// The provider depends on the event: process initiation uses
        /// ProsessInitiationMacroProvider, exit from initiation uses
        /// ExitProcessInitiationMacroProvider. Any other data type, or no event context, gives
        /// null.
        /// </summary>
        public static ProcessVariableAccessor GetChildVariables(this System.Activities.ActivityContext context)
        {
            var eventContextData = context.GetEventContext()?.Data;
            // The data type is tested before asking for a provider, so a provider of the other
            // kind is never consulted for the wrong event.
            if (eventContextData is ProcessInitiationContextData)
                return context.GetProcessMacroProvider<ProsessInitiationMacroProvider>()?.ChildVariables;
            if (eventContextData is ExitProcessInitiationContextData)
                return context.GetProcessMacroProvider<ExitProcessInitiationMacroProvider>()?.ChildVariables;
            return null;
        }

        #endregion

        #region RaiseEventMacroProvider

        /// <summary>
        /// Reads AcceptingTime from RegisterExecutorActionData, the same field GetAcceptingTime
        /// returns; DateTime.MinValue when that data is absent.
        /// </summary>
        public static System.DateTime GetCancellationTime(this System.Activities.ActivityContext context)
        {
            return context.GetContextData<RegisterExecutorActionData>()?.AcceptingTime ?? System.DateTime.MinValue;
        }

        /// <summary>
        /// Gets RaiseEventTime from BusinessProcessMacroProvider, falling back to DateTime.MinValue
        /// when no provider is found.
        /// </summary>
        public static System.DateTime GetRaiseEventTime(this System.Activities.ActivityContext context)
        {
            return context.GetProcessMacroProvider<BusinessProcessMacroProvider>()?.RaiseEventTime ?? System.DateTime.MinValue;
        }

        #endregion

        #region DoBranchMacroProvider

        /// <summary>
        /// Returns the branch target state from DoBranchMacroProvider in the active culture, or
        /// null without that provider.
        /// </summary>
        public static ObjectAccessor GetTargetState(this System.Activities.ActivityContext context)
        {
            var instance = context.GetProcessMacroProvider<DoBranchMacroProvider>();
            if (instance == null)
                return null;
            return AccessorManager.Culture == Language.EN ? instance.TargetState : instance.ЦелевоеСостояние;
        }

        #endregion

        #region DoBranch, ExitState modules

        /// <summary>
        /// Transition data reads the solution from DoBranchMacroProvider, exit-state data from
        /// ExitStateMacroProvider; any other event data returns null.
        /// </summary>
        public static ObjectAccessor GetSolution(this System.Activities.ActivityContext context)
        {
            EventContextData eventContextData = context.GetEventContext()?.Data;
            // Checked first, so data matching both TransitionContextData and ExitStateContextData
            // is served by the branch provider.
            if (eventContextData is TransitionContextData)
            {
                var instance = context.GetProcessMacroProvider<DoBranchMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Solution : instance.Решение;
            }
            if (eventContextData is ExitStateContextData)
            {
                var instance = context.GetProcessMacroProvider<ExitStateMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Solution : instance.Решение;
            }
            return null;
        }

        /// <summary>
        /// Agreement-exit data reads from ExitAgreementStateMacroProvider and plain exit-state data
        /// from ExitStateMacroProvider; other data gives null.
        /// </summary>
        public static IEnumerable<ObjectAccessor> GetSolutions(this System.Activities.ActivityContext context)
        {
            EventContextData eventContextData = context.GetEventContext()?.Data;
            // Checked before ExitStateContextData, so data matching both types goes to the
            // agreement provider.
            if (eventContextData is ExitAgreementStateContextDataEx)
            {
                var instance = context.GetProcessMacroProvider<ExitAgreementStateMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Solutions : instance.Решения;
            }
            if (eventContextData is ExitStateContextData)
            {
                var instance = context.GetProcessMacroProvider<ExitStateMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Solutions : instance.Решения;
            }
            return null;
        }

        #endregion

        #region ExitAgreementState, ExitUserState, RegisterExecutor modules

        /// <summary>
        /// Picks the provider by event data type in a fixed order: executor registration, before
        /// exiting a user state, then exiting a user state. No match returns null.
        /// </summary>
        public static ObjectAccessor GetExecutor(this System.Activities.ActivityContext context)
        {
            EventContextData eventContextData = context.GetEventContext()?.Data;
            // Executor registration data is served by ExecutorTaskActionMacroProvider, not by a
            // provider named after registration.
            if (eventContextData is RegisterExecutorActionData)
            {
                var instance = context.GetProcessMacroProvider<ExecutorTaskActionMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Executor : instance.Исполнитель;
            }
            if (eventContextData is BeforeExitUserStateContextData)
            {
                var instance = context.GetProcessMacroProvider<BeforeExitUserStateMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Executor : instance.Исполнитель;
            }
            if (eventContextData is ExitUserStateContextData)
            {
                var instance = context.GetProcessMacroProvider<ExitUserStateMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Executor : instance.Исполнитель;
            }
            return null;
        }

        /// <summary>
        /// Entering an agreement state reads from EnterAgreementStateMacroProvider and exiting one
        /// from ExitAgreementStateMacroProvider; other data returns null.
        /// </summary>
        public static IEnumerable<ObjectAccessor> GetExecutors(this System.Activities.ActivityContext context)
        {
            EventContextData eventContextData = context.GetEventContext()?.Data;
            if (eventContextData is EnterAgreementStateContextData)
            {
                var instance = context.GetProcessMacroProvider<EnterAgreementStateMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Executors : instance.Исполнители;
            }
            if (eventContextData is ExitAgreementStateContextDataEx)
            {
                var instance = context.GetProcessMacroProvider<ExitAgreementStateMacroProvider>();
                if (instance == null)
                    return null;
                return AccessorManager.Culture == Language.EN ? instance.Executors : instance.Исполнители;
            }
            return null;
        }

        #endregion

        #region ExitAgreementState module

        /// <summary>
        /// Returns -1 when no ExitAgreementStateContextDataEx is present, so -1 means no
        /// agreement-exit data rather than a real condition value.
        /// </summary>
        public static int GetSolutionCondition(this System.Activities.ActivityContext context)
        {
            return context.GetContextData<ExitAgreementStateContextDataEx>()?.SolutionCondition ?? -1;
        }

        #endregion

        #region ExitUserState module

        /// <summary>
        /// Returns DateTime.MinValue when the context has no ExitUserStateContextData.
        /// </summary>
        public static System.DateTime GetMakeDecisionTime(this System.Activities.ActivityContext context)
        {
            return context.GetContextData<ExitUserStateContextData>()?.MakeDecisionTime ?? System.DateTime.MinValue;
        }

        /// <summary>
        /// Gets the user comment through GetUserComment on the exit-user-state data; null when that
        /// data is absent.
        /// </summary>
        public static string GetComment(this System.Activities.ActivityContext context)
        {
            return context.GetContextData<ExitUserStateContextData>()?.GetUserComment();
        }

        #endregion

        #region ExitState module

        /// <summary>
        /// Missing ExitStateContextData yields false, so false can also mean there is no exit-state
        /// data.
        /// </summary>
        public static bool GetIsCompleteTask(this System.Activities.ActivityContext context)
        {
            return context.GetContextData<ExitStateContextData>()?.IsCompleteTask ?? false;
        }

        #endregion

        #region RegisterExecutor module

        /// <summary>
        /// Reads AcceptingTime from RegisterExecutorActionData, falling back to DateTime.MinValue.
        /// </summary>
        public static System.DateTime GetAcceptingTime(this System.Activities.ActivityContext context)
        {
            return context.GetContextData<RegisterExecutorActionData>()?.AcceptingTime ?? System.DateTime.MinValue;
        }

        #endregion

        #region Manual process starting

        /// <summary>
        /// Reads the name from StartingBusinessProcessContextData; null when the context does not
        /// hold that data.
        /// </summary>
        public static string GetProcessName(this System.Activities.ActivityContext context)
        {
            var contextData = context.GetContextData<StartingBusinessProcessContextData>();
            return contextData?.ProcessName;
        }

        /// <summary>
        /// Writes into the context data object itself; without StartingBusinessProcessContextData
        /// the call changes nothing and reports no error.
        /// </summary>
        public static void SetProcessName(this System.Activities.ActivityContext context, string processName)
        {
            StartingBusinessProcessContextData contextData = context.GetContextData<StartingBusinessProcessContextData>();
            if (contextData != null)
                contextData.ProcessName = processName;
        }

        #endregion

        #region Include objects

        /// <summary>
        /// Hands the objects to ProcessActionContextData.IncludeObjects; if that data is missing
        /// the call does nothing.
        /// </summary>
        public static void IncludeObjects(this System.Activities.ActivityContext context, IEnumerable<ObjectAccessor> objects)
        {
            context.GetContextData<ProcessActionContextData>()?.IncludeObjects(objects);
        }

        /// <summary>
        /// Same lookup as IncludeObjects but adds appendant objects; a silent no-op without
        /// ProcessActionContextData.
        /// </summary>
        public static void IncludeAppendantObjects(this System.Activities.ActivityContext context, IEnumerable<ObjectAccessor> objects)
        {
            context.GetContextData<ProcessActionContextData>()?.IncludeAppendantObjects(objects);
        }

        #endregion
    }
}

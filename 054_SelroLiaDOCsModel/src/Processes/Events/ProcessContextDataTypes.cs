/*
 * Maps event context data types to the macro provider type used for them by default, and keeps the
 * property lists of those providers. The static constructor creates both dictionaries and runs
 * Register, which loads each provider's properties through PropertyLoader and records the data
 * type for each provider that is paired with one. GetDefaultMacroProvider resolves a data type by
 * exact match, optionally by walking its base types, and otherwise falls back to
 * ProcessMacroProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Macros.Processes.Properties;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Processes.Events
{
    /// <summary>
    /// Описывает типы свойств, доступных в макросах для различных <see cref="EventContextData"/>.
    /// </summary>
    internal static class ProcessContextDataTypes
    {
        /// <summary>
        /// Both dictionaries must exist before Register runs, since Register writes into
        /// RegisteredEventContextDataTypes.
        /// </summary>
        static ProcessContextDataTypes()
        {
            RegisteredProperties = new Dictionary<Type, List<ConnectedPropertyInfo>>();
            RegisteredEventContextDataTypes = new Dictionary<Type, Type>();

            Register();
        }

        public static Dictionary<Type, List<ConnectedPropertyInfo>> RegisteredProperties
        {
            get;
        }

        /// <summary>
        /// Keyed by event context data type, with the provider type as value. Register fills it
        /// through the indexer, so registering the same data type again overwrites the earlier
        /// provider instead of throwing.
        /// </summary>
        public static Dictionary<Type, Type> RegisteredEventContextDataTypes
        {
            get;
        }

        public static ConnectedPropertyInfo[] GetProviderProperties(Type providerType)
        {
            // An unregistered provider yields an empty array. A registered one yields a fresh
            // array from ToArray, so callers cannot change the stored list through the result.
            if (!RegisteredProperties.TryGetValue(providerType, out List<ConnectedPropertyInfo> properties))
            {
                return Array.Empty<ConnectedPropertyInfo>();
            }

            return properties.ToArray();
        }

        public static Type GetDefaultMacroProvider(Type eventContextDataType, bool searchByBaseType = false)
        {
            if (RegisteredEventContextDataTypes.TryGetValue(eventContextDataType, out Type result))
            {
                return result;
            }

            // The static constructor fills this table, so it is empty only if something emptied
            // it. In that case registration is rerun once and the lookup is retried.
            if (RegisteredEventContextDataTypes.Count == 0)
            {
                Register();
            }

            if (RegisteredEventContextDataTypes.TryGetValue(eventContextDataType, out result))
            {
                return result;
            }

            // Walks the base type chain and stops at the first registered ancestor. Example: an
            // unregistered subclass of StateContextData resolves to StateMacroProvider with the
            // flag set, and to ProcessMacroProvider without it.
            if (searchByBaseType)
            {
                eventContextDataType = eventContextDataType.BaseType;

                while (!(eventContextDataType is null))
                {
                    // On a miss TryGetValue sets result to null, so a value from an earlier
                    // iteration never carries over.
                    RegisteredEventContextDataTypes.TryGetValue(eventContextDataType, out result);

                    if (!(result is null))
                    {
                        return result;
                    }

                    eventContextDataType = eventContextDataType.BaseType;
                }
            }

            return typeof(ProcessMacroProvider);
        }

        private static void Register<TMacroProvider, TEventContextData>()
            where TMacroProvider : MacroProvider
            where TEventContextData : EventContextData
        {
            Register<TMacroProvider>();

            RegisteredEventContextDataTypes[typeof(TEventContextData)] = typeof(TMacroProvider);
        }

        /// <summary>
        /// Only loads the provider's properties. No data type is mapped to it here, so
        /// GetProviderProperties can find it by provider type, but this registration never makes it
        /// a default.
        /// </summary>
        private static void Register<TMacroProvider>()
            where TMacroProvider : MacroProvider
        {
            PropertyLoader.Load(typeof(TMacroProvider));
        }

        private static void Register()
        {
            // EventContextData is mapped to ProcessMacroProvider, so a base type walk from any of
            // its subclasses ends at that entry at the latest.
            Register<ProcessMacroProvider, EventContextData>();
            Register<BusinessProcessMacroProvider, BusinessProcessContextData>();
            Register<BaseStartingBusinessProcessMacroProvider, BaseStartingBusinessProcessContextData>();
            Register<StartingBusinessProcessMacroProvider, StartingBusinessProcessContextData>();
            Register<ExecutorTaskActionMacroProvider, Processes.Notification.ServerTasks.Data.Internal.RegisterExecutorActionData>();
            Register<CancelTaskMacroProvider>();
            Register<RegisterExecutorMacroProvider>();
            Register<StateMacroProvider, StateContextData>();
            Register<BeforeCreatingTaskMacroProvider, BeforeCreatingTaskContextData>();
            Register<CreatingObjectSavingMacroProvider, CreatingObjectSavingContextData>();
            Register<BeforeExitUserStateMacroProvider, BeforeExitUserStateContextData>();
            Register<BeforeUserMakeDecisionBranchMacroProvider>();
            Register<ConditionBranchingObjectMacroProvider>();
            Register<EnterAgreementStateMacroProvider, EnterAgreementStateContextData>();
            Register<EnterExceptionStateMacroProvider>();
            Register<EnterPlainStateMacroProvider>();
            Register<ExitStateMacroProvider, ExitStateContextData>();
            Register<ExitAgreementStateMacroProvider, ExitAgreementStateContextDataEx>();
            Register<ExitProcessInitiationMacroProvider, ExitProcessInitiationContextData>();
            Register<ExitUserStateMacroProvider, ExitUserStateContextData>();
            Register<ExitWaitStateMacroProvider, ExitWaitActionContextData>();
            Register<ExitWaitNotificationMacroProvider, ExitWaitNotificationContextData>();
            Register<ExitWorkStateMacroProvider>();
            Register<UserMakeDecisionBranchMacroProvider>();
            Register<NoDecisionAgreementStateMacroProvider>();
            Register<ProsessInitiationMacroProvider, ProcessInitiationContextData>();
            Register<ReplanMacroProvider, ReplanContextData>();
            Register<DoBranchMacroProvider, TransitionContextData>();
        }
    }
}

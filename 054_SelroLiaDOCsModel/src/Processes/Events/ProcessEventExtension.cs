using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Macros.Processes.Properties;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events
{
    /// <summary>
    /// Предоставляет методы расширения для <see cref="ProcessEvent"/>.
    /// </summary>
    public static class ProcessEventExtension
    {
        /// <summary>
        /// Filled through RegisterEventDefaultMacroProvider. This dictionary has no locking of its
        /// own.
        /// </summary>
        private static readonly Dictionary<ProcessEvent, Type> _registeredProviders = new Dictionary<ProcessEvent, Type>();

        public static Dictionary<Type, List<ConnectedPropertyInfo>> RegisteredProperties => ProcessContextDataTypes.RegisteredProperties;

        /// <summary>
        /// Registering the same event again replaces its provider. Null is rejected before it can
        /// reach the dictionary.
        /// </summary>
        internal static void RegisterEventDefaultMacroProvider<TMacroProvider>(this ProcessEvent processEvent)
            where TMacroProvider : ProcessMacroProvider
        {
            if (processEvent is null)
            {
                throw new ArgumentNullException(nameof(processEvent));
            }

            var defaultMacroProvider = typeof(TMacroProvider);

            _registeredProviders[processEvent] = defaultMacroProvider;
        }

        /// <summary>
        /// An event that was never registered gets ProcessMacroProvider, not null.
        /// </summary>
        public static Type GetDefaultMacroProvider(this ProcessEvent processEvent)
        {
            if (processEvent is null)
            {
                throw new ArgumentNullException(nameof(processEvent));
            }

            if (!_registeredProviders.TryGetValue(processEvent, out Type providerType))
            {
                return typeof(ProcessMacroProvider);
            }

            return providerType;
        }

        /// <summary>
        /// Properties come from the event's registered provider, or from ProcessMacroProvider when
        /// none is registered.
        /// </summary>
        public static ConnectedPropertyInfo[] GetEventProperties(this ProcessEvent processEvent)
        {
            if (processEvent is null)
            {
                throw new ArgumentNullException(nameof(processEvent));
            }

            Type providerType = processEvent.GetDefaultMacroProvider();

            return ProcessContextDataTypes.GetProviderProperties(providerType);
        }

        /// <summary>
        /// Получает тип стандартного провайдера макросов для обработчика события.
        /// </summary>
        /// <param name="eventContextDataType">Тип объекта, предоставляемого обработчику события.</param>
        /// <param name="searchByBaseType">Указывает, следует ли искать по типу <paramref name="eventContextDataType"/>, <see langword="true"/> или поиск через все базовые типы.</param>
        /// <returns>Тип стандартного провайдера макросов.</returns>
        public static Type GetDefaultMacroProvider(Type eventContextDataType, bool searchByBaseType = false)
        {
            return ProcessContextDataTypes.GetDefaultMacroProvider(eventContextDataType, searchByBaseType);
        }

        /// <summary>
        /// Получает тип стандартного провайдера макросов для обработчика события.
        /// </summary>
        /// <param name="owner">Объект справочника, определяющий обработчик события.</param>
        /// <param name="parameterGuid">Идентификатор параметра, который определяет обработчик события.</param>
        /// <returns>Тип стандартного провайдера макросов.</returns>
        public static Type GetDefaultMacroProvider(ReferenceObject owner, Guid parameterGuid = default)
        {
            // For a procedure, only the ProcessName parameter selects the starting-process
            // provider. Every other parameter, including the default Guid, selects
            // BusinessProcessMacroProvider.
            if (owner is ProcedureReferenceObject)
            {
                if (parameterGuid == ProcedureReferenceObject.FieldKeys.ProcessName)
                {
                    return typeof(BaseStartingBusinessProcessMacroProvider);
                }

                return typeof(BusinessProcessMacroProvider);
            }

            if (owner is BranchObject)
            {
                return typeof(DoBranchMacroProvider);
            }

            // Any owner that is neither a procedure nor a branch, including null, falls back to
            // the state provider.
            return typeof(StateMacroProvider);
        }
    }
}

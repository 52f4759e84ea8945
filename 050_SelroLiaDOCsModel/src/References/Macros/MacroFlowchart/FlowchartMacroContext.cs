using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Internal.Macros;
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Macros.MacroFlowchart
{
    /// <summary>
    /// Контекст для выполнения блок-схемы
    /// </summary>
    public class FlowchartMacroContext
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="macroContext">Контекст макроса</param>
        public FlowchartMacroContext(MacroContext macroContext)
        {
            // Every context gets a base provider built from the macro context. Typed providers are
            // added lazily through GetProvider.
            MacroProvider = new MacroProviderImpl(macroContext);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="macroContext">Контекст макроса</param>
        /// <param name="parameters">Параметры выполнения блок-схемы</param>
        public FlowchartMacroContext(MacroContext macroContext, IEnumerable<object> parameters)
            : this(macroContext)
        {
            // A null parameter list leaves Parameters empty rather than failing.
            if (parameters != null)
                Parameters.AddRange(parameters);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="macroContext">Контекст макроса</param>
        /// <param name="sender">Отправитель</param>
        /// <param name="args">Параметры</param>
        public FlowchartMacroContext(MacroContext macroContext, object sender, object args)
            : this(macroContext)
        {
            Sender = sender;
            Args = args;
        }

        /// <summary>
        /// Провайдер макроса
        /// </summary>
        public MacroProvider MacroProvider { get; private set; }

        /// <summary>
        /// Параметры выполнения блок-схемы
        /// </summary>
        public List<object> Parameters { get; } = new List<object>();

        /// <summary>
        /// Результат выполнения блок-схемы
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// Отправитель события, по которому запускается блок-схема
        /// </summary>
        public object Sender { get; set; }

        /// <summary>
        /// Аргументы события, по которому запускается блок-схема
        /// </summary>
        public object Args { get; set; }

        /// <summary>
        /// Конструктор формул
        /// </summary>
        public IFormulaMacroCreator FormulaCreator { get; set; }

        /// <summary>
        /// Режим выполнения макроса
        /// </summary>
        public FlowchartMacroWorkflowExecuteMode Mode { get; set; } = FlowchartMacroWorkflowExecuteMode.Invoker;

        /// <summary>
        /// Возвращает провайдер, соответствующий заданному типу провайдера
        /// </summary>
        /// <typeparam name="T">Тип провайдера</typeparam>
        /// <param name="createProviderAction">Метод, который создает провайдер заданного типа</param>
        /// <returns>Провайдер заданного типа</returns>
        internal T GetProvider<T>(Func<T> createProviderAction) where T : MacroProvider
        {
            // Providers are cached by their static type T. Later calls for the same T return the
            // first instance and never call the factory again.
            var type = typeof(T);

            if (_providers.TryGetValue(type, out var provider))
            {
                return provider as T;
            }

            if (createProviderAction == null)
            {
                throw new ArgumentNullException(nameof(createProviderAction));
            }

            var providerImpl = createProviderAction();
            if (providerImpl == null)
            {
                // A factory that returns null is treated as a failure, so a null is never cached.
                throw new InvalidOperationException(nameof(createProviderAction));
            }

            // The dictionary is not synchronized, so one context should not create providers from
            // several threads.
            _providers.Add(type, providerImpl);

            return providerImpl;
        }

        private readonly Dictionary<Type, MacroProvider> _providers = new Dictionary<Type, MacroProvider>();
    }
}

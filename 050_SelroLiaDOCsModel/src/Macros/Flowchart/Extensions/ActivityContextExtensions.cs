/*
 * Extension methods that reach the FlowchartMacroContext registered as a workflow extension on an
 * activity context, and from it get the macro provider, the macro context, the formula creator and
 * the server connection. Nearly every method starts with GetFlowchartMacroContext and uses its
 * result directly, so the extension must be registered before any activity calls them. Variable
 * access goes through GetProperty, which looks up a property descriptor by name on the context's
 * DataContext. GetVariableValue and SetVariableValue throw when the name is absent, while
 * TryVariableValue reports false. Return stores the result on the shared flowchart context and
 * then aborts the workflow with an exception that carries the same result.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.References.Macros.MacroFlowchart;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Extensions
{
    /// <summary>
    /// Расширения для <see cref="ActivityContext"/>.
    /// </summary>
    public static class ActivityContextExtensions
    {
        /// <summary>
        /// Получить макроконтекст из <see cref="FlowchartMacroContext"/>.
        /// </summary>
        /// <param name="context">Контекст активности.</param>
        /// <returns>Контекст макроса.</returns>
        public static MacroContext GetMacroContext(this ActivityContext context)
        {
            // Goes through two hops, the flowchart context and then its MacroProvider, so both
            // must be set.
            return context.GetFlowchartMacroContext().MacroProvider.Context;
        }

        /// <summary>
        /// Получить провайдер макросов блок-схемы.
        /// </summary>
        /// <param name="context">Контекст активности.</param>
        /// <returns>Провайдер макросов.</returns>
        public static MacroProvider GetMacroProvider(this ActivityContext context)
        {
            return context.GetFlowchartMacroContext().MacroProvider;
        }

        /// <summary>
        /// Получить объект формулы.
        /// </summary>
        /// <param name="context">Контекст активности.</param>
        /// <returns>Объект формулы.</returns>
        public static FormulaMacro GetFormulaMacro(this ActivityContext context)
        {
            // Falls back to a new default FormulaMacro when there is no creator or when
            // CreateFormula, called with an empty string, returns null.
            return context.GetFlowchartMacroContext().FormulaCreator?.CreateFormula(string.Empty) ?? new FormulaMacro();
        }

        /// <summary>
        /// Unlike GetFormulaMacro, this returns the creator as stored, so callers must handle null
        /// themselves.
        /// </summary>
        public static IFormulaMacroCreator GetFormulaCreator(this ActivityContext context)
        {
            return context.GetFlowchartMacroContext().FormulaCreator;
        }

        /// <summary>
        /// Получить соединение с сервером.
        /// </summary>
        /// <param name="context">Контекст активности.</param>
        /// <returns>Соединение с сервером.</returns>
        public static ServerConnection GetConnection(this ActivityContext context)
        {
            // The connection is read through GetMacroContext, so it depends on the flowchart
            // context, its provider and the provider's context.
            return context.GetMacroContext().Connection;
        }

        /// <summary>
        /// Вернуть результат и прервать выполнение схемы.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="result">Результат.</param>
        public static void Return(this NativeActivityContext context, object result)
        {
            // Сохранить результат.
            context.GetFlowchartMacroContext().Result = result;

            // Прервать.
            context.Abort(new FlowchartMacroReturnException(result));
        }

        /// <summary>
        /// Получить значение переменной из контекста.
        /// </summary>
        /// <param name="variableName">Имя переменной.</param>
        /// <returns></returns>
        public static object GetVariableValue(this ActivityContext context, string variableName)
        {
            // The default canThrow is true, so an unknown name raises InvalidOperationException
            // instead of returning null.
            var property = context.GetProperty(variableName);

            return property.GetValue(context.DataContext);
        }

        public static bool TryVariableValue(this ActivityContext context, string variableName, out object value)
        {
            // canThrow is false here, so a missing variable comes back as a null descriptor
            // instead of an exception.
            var property = context.GetProperty(variableName, false);
            if(property is null)
            {
                value = null;
                return false;
            }

            // A found variable whose value is null still returns true; the result tells "absent"
            // apart from "null".
            value = property.GetValue(context.DataContext);
            return true;
        }

        public static void SetVariableValue(this ActivityContext context, string variableName, object value)
        {
            // Unknown names throw before any write happens, so no new variable is ever created
            // here.
            var property = context.GetProperty(variableName);

            property.SetValue(context.DataContext, value);
        }

        public static FlowchartMacroContext GetFlowchartMacroContext(this ActivityContext context)
        {
            // The methods above dereference this result without a null check.
            return context.GetExtension<FlowchartMacroContext>();
        }

        public static T GetProvider<T>(this ActivityContext context, Func<T> createProviderAction) 
            where T : MacroProvider
        {
            // Passes the factory on to the flowchart context, which decides whether to call it.
            return context.GetFlowchartMacroContext().GetProvider(createProviderAction);
        }

        internal static PropertyDescriptor GetProperty(this ActivityContext context, string variableName, bool canThrow = true)
        {
            // The PropertyDescriptorCollection indexer returns null for a name it does not hold,
            // and it is the only source of a missing variable.
            PropertyDescriptor property = context.DataContext.GetProperties()[variableName];
            if (canThrow && property is null)
            {
                // The message is formatted with the requested name so the missing variable can be
                // identified.
                throw new InvalidOperationException(string.Format(Resources.Strings.Messages.VariableNotFoundError,
                    variableName));
            }
            return property;
        }

        internal static PropertyDescriptor GetProperty(this ActivityContext context, InArgument<string> variable)
        {
            // The argument is evaluated in this context first, and the resulting name goes through
            // the throwing lookup.
            string variableName = variable.Get(context);
            return context.GetProperty(variableName);
        }
    }
}

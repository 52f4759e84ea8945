using System;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Macros.MacroFlowchart
{
    /// <summary>
    /// Менеджер для обработки обработчиков событий в макросах.
    /// </summary>
    public static class FlowchartMacroHandlerManager
    {
        /// <summary>
        /// Определяет, существует ли в событии хотя бы один обработчик.
        /// </summary>
        /// <param name="handler">Обработчик события.</param>
        /// <returns>
        /// <value>true</value> - если существует хотя бы один обработчик; в противном случае - <value>false</value>.
        /// </returns>
        public static bool CanInvoke(ActivityEventHandler handler)
        {
            // A null handler and a handler with no body are both treated as not invokable.
            return handler != null && !handler.IsEmpty;
        }

        /// <summary>
        /// Вызывает обработчик события.
        /// </summary>
        /// <param name="handler">Обработчик.</param>
        /// <param name="args">Параметры события.</param>
        /// <returns>Результат вызова обработчика.</returns>
        public static object Invoke(ActivityEventHandler handler, object args)
        {
            // A missing handler is a no-op returning null, but null args throw. The null-handler
            // check comes first.
            if (handler == null)
            {
                return null;
            }

            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // The handler code is validated before any context is built, so invalid code throws
            // without running.
            FlowchartMacroManager.ValidateAndThrowOnError(Texts.HandlerText, handler.Code);

            // The handler's own sender and context are reused, and only the args come from the
            // caller.
            var context = new FlowchartMacroContext(handler.Context, handler.Sender, args);
            return FlowchartMacroManager.Calculate(handler.Code, context);
        }
    }
}

using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Mail.Extensions
{
    /// <summary>
    /// Представляет методы расширения для типа <see cref="ProcessMailData"/>.
    /// </summary>
    public static class ProcessMailDataExtensions
    {
        /// <summary>
        /// Возвращает состояние, вызвавшего обработку исключения.
        /// </summary>
        /// <param name="data">Данные о выполнении бизнес-процесса.</param>
        /// <returns>
        /// Состояние, вызвавшего обработку исключения; <c>null</c>, если процесс не был обработан в состоянии обработки исключения.
        /// </returns>
        public static StateObject GetExceptionState(this ProcessMailData data)
        {
            // Null when there is no action, its data is not exception data, or the inner context
            // is not a state context.
            return (data.ActiveAction?.GetData() as ActiveActionExceptionData)?.Data is StateContextData context
                ? context.State
                : null;
        }

        /// <summary>
        /// Возвращает значение, указывающее, относится ли задача, к типу задач, назначенных пользователю по обработке исключения бизнес-процесса.
        /// </summary>
        /// <param name="data">Данные о выполнении бизнес-процесса.</param>
        /// <returns>
        /// <c>True</c>, если задача, созданная для выполнения этапа обработки исключения бизнес-процесса;
        /// в противном случае, <c>False</c>.
        /// </returns>
        public static bool IsUserDecidesExceptionState(this ProcessMailData data)
        {
            // A null state counts as false, and so does any case where GetExceptionState would
            // return null.
            return (data.ActiveAction?.GetData() as ActiveActionExceptionData)?.Data is StateContextData context && context.State?.IsUserDecides == true;
        }
    }
}

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Classes
{
    /// <summary>
    /// Информация о переменных контекста процесса.
    /// </summary>
    public abstract class ProcessContextVariableInfo : ContextVariableInfo
    {
        #region Конструкторы

        /// <summary>
        /// Создает информацию о переменной контекста процесса.
        /// </summary>
        /// <param name="displayName">Отображаемое имя.</param>
        /// <param name="variableName">Имя переменной.</param>
        /// <param name="variableType">Тип переменной.</param>
        /// <param name="description">Описание.</param>
        protected ProcessContextVariableInfo(string displayName, string variableName, DefaultSupportedType variableType, string description)
            : base(displayName, variableName, variableType, description, Texts.BusinessProcessContextText)
        {

        }

        #endregion
    }
}

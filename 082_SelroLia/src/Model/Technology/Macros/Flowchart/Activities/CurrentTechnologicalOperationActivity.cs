using System.Activities;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод получения текущей технологической операции в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class CurrentTechnologicalOperationActivity : CodeActivity<object>
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurrentTechnologicalOperationActivity"/>.
        /// </summary>
        public CurrentTechnologicalOperationActivity()
        {
            DisplayName = Name;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Далее выполняется при выполнении экземпляра активности.
        /// </summary>
        /// <returns>Текущая технологическая операция.</returns>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        protected override object Execute(CodeActivityContext context)
        {
            // The provider comes from the context, so the result depends on which operation the
            // macro is running for.
            return context.GetTechnologyMacroProvider().GetCurrentTechnologicalOperation();
        }

        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Текущая операция";
    }
}

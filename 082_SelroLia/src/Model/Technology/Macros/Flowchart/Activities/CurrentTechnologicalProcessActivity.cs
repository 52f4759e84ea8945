using System.Activities;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод получения текущего технологического процесса в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class CurrentTechnologicalProcessActivity : CodeActivity<object>
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurrentTechnologicalProcessActivity"/>.
        /// </summary>
        public CurrentTechnologicalProcessActivity()
        {
            DisplayName = Name;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Далее выполняется при выполнении экземпляра активности.
        /// </summary>
        /// <returns>Текущий техпроцесс.</returns>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        protected override object Execute(CodeActivityContext context)
        {
            // The provider comes from the context, so the result depends on which process the
            // macro is running for.
            return context.GetTechnologyMacroProvider().GetCurrentTechnologicalProcess();
        }

        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Текущий техпроцесс";
    }
}

using System.Activities;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод получения текущего выбора заготовки в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class CurrentPieceSelectionActivity : CodeActivity<object>
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurrentPieceSelectionActivity"/>.
        /// </summary>
        public CurrentPieceSelectionActivity()
        {
            DisplayName = Name;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Далее выполняется при выполнении экземпляра активности.
        /// </summary>
        /// <returns>Текущий выбор заготовки.</returns>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        protected override object Execute(CodeActivityContext context)
        {
            // The provider comes from the context, so the result depends on which blank selection
            // the macro is running for.
            return context.GetTechnologyMacroProvider().GetCurrentPieceSelection();
        }

        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Текущий выбор заготовки";
    }
}

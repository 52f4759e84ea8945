using System.Activities;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Computations;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Предоставляет метод поиска выбора заготовки в логическом представлении алгоритма макроса <see cref="ComputationRunner"/>.
    /// </summary>
    public sealed class FindPieceSelectionsActivity : CodeActivity<object>, IFilterActivity
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FindPieceSelectionsActivity"/>.
        /// </summary>
        public FindPieceSelectionsActivity()
        {
            DisplayName = Name;
            // Registers the constraint that makes the designer supply Filter through its filter
            // editor.
            Constraints.AddFilter(this);
        }

        #endregion

        #region Аргументы инструкции

        /// <summary>
        /// Получает или задаёт информацию об условиях фильтрации.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(default(string))]
        public InArgument<string> Filter { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Далее выполняется при выполнении экземпляра активности.
        /// </summary>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        /// <returns>Информация о найденных выборах заготовки.</returns>
        protected override object Execute(CodeActivityContext context)
        {
            // An unset filter becomes an empty string before parsing, so a missing filter is
            // parsed as no search terms instead of passing null.
            var filter = SearchTerm.Parse(Filter.Get(context) ?? string.Empty);
            return new ComputationRunner(context.GetMacroContext()).FindPieceSelections(filter.ToArray());
        }
        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Найти выбор заготовки";
    }
}

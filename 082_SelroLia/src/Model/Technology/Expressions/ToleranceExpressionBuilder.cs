namespace SelroLia.Model.Technology.Expressions
{
    /// <summary>
    /// Предоставляет возможность создания выражений доп. Т на основе поля допуска.
    /// </summary>
    public class ToleranceExpressionBuilder : IDeviationExpressionBuilder
    {
        private readonly string _toleranceGrade;

        /// <summary>
        /// Создает новый экземпляр класса <see cref="ToleranceExpressionBuilder"/>
        /// </summary>
        /// <param name="toleranceGrade">Поле допуска, например js10</param>
        public ToleranceExpressionBuilder(string toleranceGrade)
        {
            _toleranceGrade = toleranceGrade;
        }

        /// <inheritdoc />
        public string Build(int displayFormatIndex) => $"Доп[\"{_toleranceGrade}\"{(displayFormatIndex == 0 ? string.Empty : ", " + displayFormatIndex)}]";
    }
}

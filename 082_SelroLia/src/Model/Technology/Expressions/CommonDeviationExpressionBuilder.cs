using System.Globalization;

namespace SelroLia.Model.Technology.Expressions
{
    /// <summary>
    /// Предоставляет возможность создания выражений доп. Т на основе заданных границ.
    /// </summary>
    public class CommonDeviationExpressionBuilder : IDeviationExpressionBuilder
    {
        private readonly double _lowerDeviation;
        private readonly double _upperDeviation;

        /// <summary>
        /// Создает новый экземпляр класса <see cref="CommonDeviationExpressionBuilder"/>
        /// </summary>
        /// <param name="lowerDeviation">Заданное нижнее отклонение</param>
        /// <param name="upperDeviation">Заданное верхнее отклонение</param>
        public CommonDeviationExpressionBuilder(double lowerDeviation, double upperDeviation)
        {
            _lowerDeviation = lowerDeviation;
            _upperDeviation = upperDeviation;
        }

        /// <inheritdoc />
        public string Build(int displayFormatIndex) => $"Доп[{GetDeviation(_upperDeviation)}, {GetDeviation(_lowerDeviation)}" +
            $"{(displayFormatIndex == 0 ? string.Empty : ", " + displayFormatIndex)}]";

        private string GetDeviation(double deviation)
        {
            // Invariant culture keeps the decimal point as "." whatever the machine's locale, so
            // the expression text stays the same everywhere.
            string deviationAsString = deviation.ToString("G", CultureInfo.InvariantCulture.NumberFormat);
            // Only positive values get an explicit "+"; zero is written as "0" and negatives keep
            // their own sign.
            return deviation > 0 ? $"+{deviationAsString}" : deviationAsString;
        }
    }
}

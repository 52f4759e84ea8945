namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Members run from the smallest unit to the largest, so comparing their numeric values orders
    /// units by size. For example, Millisecond is 0 and Year is 8.
    /// </summary>
    public enum DateTimeMeasurementUnitType
    {
        /// <summary>
        /// Мс.
        /// </summary>
        Millisecond,

        /// <summary>
        /// Сек.
        /// </summary>
        Second,

        /// <summary>
        /// Мин.
        /// </summary>
        Minute,

        /// <summary>
        /// Час.
        /// </summary>
        Hour,

        /// <summary>
        /// Дн.
        /// </summary>
        Day,

        /// <summary>
        /// Нед.
        /// </summary>
        Week,

        /// <summary>
        /// Мес.
        /// </summary>
        Month,

        /// <summary>
        /// Кв.
        /// </summary>
        Quarter,

        /// <summary>
        /// Год.
        /// </summary>
        Year
    }
}

namespace SelroLia.Reporting.Bom
{
    /// <summary>
    /// Тип объединения строк.
    /// </summary>
    public enum MergeKind
    {
        /// <summary>
        /// Не объединять.
        /// </summary>
        None,

        /// <summary>
        /// Игнорировать строку, если в состав добавлена строка с таким же ключом.
        /// </summary>
        Ignore,

        /// <summary>
        /// Складываются значения полей "Количество" в найденной и новой строках.
        /// </summary>
        Summing,

        /// <summary>
        /// Перемножаются значения полей "Количество" в найденной и новой строках.
        /// </summary>
        Multiplication,

        /// <summary>
        /// Объединить значения полей "Количество" в одну строку, разделя запятой
        /// </summary>
        Join,
    }
}

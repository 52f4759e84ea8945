namespace SelroLia.Reporting.Bom
{
    /// <summary>
    /// Режим вывода итога для группы из одной строки.
    /// </summary>
    public enum SingleRowSummaryMode
    {
        /// <summary>
        /// Values are numbered explicitly so stored settings keep their meaning.
        /// </summary>
        OutputSummary = 0,
        IgnoreSummary = 1,
        OutputEmptySummary = 2,
        OutputEmptyRow = 3,
    }
}

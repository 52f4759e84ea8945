namespace SelroLia.DOCs.References.Styles
{
    /// <summary>
    /// Used where an option may be required, forbidden, or left open; zero means it does not
    /// matter.
    /// </summary>
    internal enum DelayUsages
    {
        /// <summary>
        /// Не важно.
        /// </summary>
        NotMatter = 0,
        /// <summary>
        /// Да.
        /// </summary>
        Yes = 1,
        /// <summary>
        /// Нет.
        /// </summary>
        No = 2
    }
}

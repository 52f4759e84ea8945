namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    /// <summary>
    /// Where recursive filters were found relative to a link.
    /// </summary>
    internal enum RecursiveFilterLocation
    {
        /// <summary>
        /// No filters were found.
        /// </summary>
        NotFound,
        /// <summary>
        /// Фильтры найдены перед связью.
        /// </summary>
        BeforeLink,
        /// <summary>
        /// Фильтры найдены после связи.
        /// </summary>
        AfterLink,
        /// <summary>
        /// Связь найдена без фильтров.
        /// </summary>
        WithoutLink,
        /// <summary>
        /// Фильтры относятся к связанным объектам.
        /// </summary>
        LinkedObject
    }
}

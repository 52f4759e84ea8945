namespace SelroLia.DOCs.Model.References.Links
{
    using SelroLia.DOCs.Model.Objects;
    using SelroLia.DOCs.Model.Structure;

    /// <summary>
    /// Представляет ключ связи "1-1".
    /// </summary>
    internal sealed class OneToOneLinkKey
    {
        /// <summary>
        /// Ключ обекта версионирования, связанного с данным объектом.
        /// </summary>
        public VersionKey LinkedObjectKey;

        /// <summary>
        /// Ключ обекта, для которого задаётся связь.
        /// </summary>
        public VersionKey SourceObjectKey;

        /// <summary>
        /// Определяет, является ли связанный объект частично загружен.
        /// </summary>
        public bool IsPartialLoadObjectKey;

        /// <summary>
        /// Определяет, была ли изменена связь.
        /// Если false, то данный ключ связи считается неопределённым,
        /// его не нужно ни загружать, ни сохранять.
        /// </summary>
        public bool IsChanged;
    }
}

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// Members are ordered Create, Update, AddObjects; keep the order if the numeric values are
    /// stored.
    /// </summary>
    public enum ReferenceImportType
    {
        /// <summary>
        /// Creation of new references.
        /// </summary>
        Create,

        /// <summary>
        /// Обновление вершин.
        /// </summary>
        Update,

        /// <summary>
        /// Перемещение объектов в существующие вершины.
        /// </summary>
        AddObjects
    }
}

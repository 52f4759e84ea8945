namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.WorkHierarchy
{
    /// <summary>
    /// Перечисление, определяющее направления перемещений дат папок.
    /// </summary>
    internal enum FolderLinkDirection
    {
        /// <summary>
        /// Направление - на папку.
        /// </summary>
        ToFolder,

        /// <summary>
        /// Направление - из папок.
        /// </summary>
        FromFolder,
    }
}

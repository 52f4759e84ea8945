namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// Data is loaded first, then links to linked objects.
    /// </summary>
    public enum ImportStage
    {
        /// <summary>
        /// Основная загрузка данных.
        /// </summary>
        Data,

        /// <summary>
        /// Загрузка связей с присоединенными объектами.
        /// </summary>
        LinkedObjects,
    }
}

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch
{
    /// <summary>
    /// Определяет типы операций массового выполнения.
    /// </summary>
    public enum BulkOperationType
    {
        /// <summary>
        /// Операция индексации.
        /// </summary>
        Index = 0,
        /// <summary>
        /// Операция обновления.
        /// </summary>
        Update = 1,
        /// <summary>
        /// Операция удаления.
        /// </summary>
        Delete = 2
    }
}

namespace SelroLia.DOCs.Database.ChangingData
{
    /// <summary>
    /// Сложность формирования запроса обновления данных
    /// </summary>
    public enum UpdateQueryBuilderModels
    {
        /// <summary>
        /// Обычная модель формирования запроса обновления данных
        /// </summary>
        Default,
        /// <summary>
        /// Модель формирования запроса обновления данных с установленными связанными Cte объектами
        /// </summary>
        UpdateFromCte,
    }
}

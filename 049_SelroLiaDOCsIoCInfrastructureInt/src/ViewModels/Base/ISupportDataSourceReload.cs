namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Reloads the data, with or without rebuilding the columns.
    /// </summary>
    public interface ISupportDataSourceReload
    {
        /// <summary>
        /// Перезагрузить модель данных
        /// </summary>
        /// <param name="reloadColumns"><c>true</c> - обновить столбцы,
        /// <c>flase</c> - загрузить дынные для имеющихся столбцов.</param>
        void ReloadData(bool reloadColumns = false);
    }
}

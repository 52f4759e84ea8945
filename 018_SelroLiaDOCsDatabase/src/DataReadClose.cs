using SelroLia.DOCs.Database.DataRead;

namespace SelroLia.DOCs.Database
{
    #region Делегаты

    /// <summary>
    /// Событие при закрытии DbDataReader
    /// </summary>
    /// <param name="e">Аргументы события</param>
    public delegate void DbDataReaderClosedEvent(DbDataReaderClosedEventArgs e);
    #endregion
}

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Read-only mode of the server connection.
    /// </summary>
    public interface ISupportReadOnly
    {
        /// <summary>
        /// Возвращает <c>true</c>, если связь с сервером открыта только для чтения.
        /// </summary>
        bool IsReadOnly { get; }
    }
}

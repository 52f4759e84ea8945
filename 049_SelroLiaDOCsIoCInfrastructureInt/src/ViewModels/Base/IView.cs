namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Предоставляет интерфейс для работы с представлением
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Загружена ли форма представления
        /// </summary>
        bool IsLoaded { get; }
    }
}

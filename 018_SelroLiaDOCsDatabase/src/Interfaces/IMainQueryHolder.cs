using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Interfaces
{
    /// <summary>
    /// Интерфейс SelectQuery и TermBlock содержащие main запросы
    /// </summary>
    public interface IMainQueryHolder
    {
        /// <summary>
        /// Получение и установка основного запроса
        /// </summary>
        SelectQueryBuilder MainQuery { get; set; }
        /// <summary>
        /// Получение и установка условия с main-запросом
        /// </summary>
        TermBlock MainQueryTermBlock { get; set; }
    }
}

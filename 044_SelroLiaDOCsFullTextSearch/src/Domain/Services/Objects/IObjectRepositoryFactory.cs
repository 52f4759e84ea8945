using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    /// <summary>
    /// Определяет интерфейс фабрики для создания репозиториев объектов.
    /// </summary>
    public interface IObjectRepositoryFactory
    {
        /// <summary>
        /// Создает репозиторий объектов для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров.</param>
        /// <returns>Репозиторий объектов.</returns>
        IObjectRepository Create(ParameterGroup parameterGroup);
    }
}

using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Indices
{
    /// <summary>
    /// Определяет интерфейс сервиса для управления индексами объектов полнотекстового поиска.
    /// </summary>
    public interface IObjectIndexService
    {
        /// <summary>
        /// Проверяет существование индекса для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        /// <returns><c>true</c>, если индекс существует; иначе - <c>false</c>.</returns>
        bool Exists(ParameterGroupId parameterGroupId);
        /// <summary>
        /// Получает настройки индекса для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        /// <returns>Настройки индекса.</returns>
        IndexSettings GetSettings(ParameterGroupId parameterGroupId);

        /// <summary>
        /// Создает индекс для указанной группы параметров с заданными настройками.
        /// </summary>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        /// <param name="settings">Настройки индекса.</param>
        void Create(ParameterGroupId parameterGroupId, IndexSettings settings);
        /// <summary>
        /// Обновляет настройки индекса для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        /// <param name="settings">Настройки индекса.</param>
        void Update(ParameterGroupId parameterGroupId, IndexSettings settings);
        /// <summary>
        /// Удаляет индекс для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        void Delete(ParameterGroupId parameterGroupId);
    }
}

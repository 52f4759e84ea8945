using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    /// <summary>
    /// Определяет интерфейс сервиса для работы с документами объектов.
    /// </summary>
    public interface IObjectDocumentService
    {
        /// <summary>
        /// Проверяет существование документа объекта в указанной группе параметров.
        /// </summary>
        /// <param name="objectData">Данные объекта.</param>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        /// <returns><c>true</c>, если документ существует; иначе - <c>false</c>.</returns>
        bool Exists(ObjectData objectData, ParameterGroupId parameterGroupId);
        /// <summary>
        /// Индексирует документ объекта в указанной группе параметров.
        /// </summary>
        /// <param name="objectData">Данные объекта.</param>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        void Index(ObjectData objectData, ParameterGroupId parameterGroupId);

        /// <summary>
        /// Обновляет документ объекта в указанной группе параметров.
        /// </summary>
        /// <param name="objectData">Данные объекта.</param>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        void Update(ObjectData objectData, ParameterGroupId parameterGroupId);
        /// <summary>
        /// Удаляет документ объекта из указанной группы параметров.
        /// </summary>
        /// <param name="objectData">Данные объекта.</param>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        void Delete(ObjectData objectData, ParameterGroupId parameterGroupId);
    }
}

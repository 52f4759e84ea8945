using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    /// <summary>
    /// Определяет интерфейс сервиса для работы с индексами групп параметров.
    /// </summary>
    public interface IParameterGroupIndexService
    {
        /// <summary>
        /// Проверяет существование индекса для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров.</param>
        /// <returns><c>true</c>, если индекс существует; иначе - <c>false</c>.</returns>
        bool Exists(ParameterGroup parameterGroup);
        /// <summary>
        /// Создает индекс для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров.</param>
        void Create(ParameterGroup parameterGroup);
        /// <summary>
        /// Обновляет индекс для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров.</param>
        void Update(ParameterGroup parameterGroup);
        /// <summary>
        /// Удаляет индекс для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа параметров.</param>
        void Delete(ParameterGroup parameterGroup);
    }
}

using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Pipelines
{
    /// <summary>
    /// Определяет интерфейс сервиса для управления пайплайнами индексации объектов.
    /// </summary>
    public interface IObjectPipelineService
    {
        /// <summary>
        /// Создает пайплайн индексации для указанной группы параметров с заданными настройками.
        /// </summary>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        /// <param name="pipelineSettings">Настройки пайплайна.</param>
        void Create(ParameterGroupId parameterGroupId, PipelineSettings pipelineSettings);

        /// <summary>
        /// Удаляет пайплайн индексации для указанной группы параметров.
        /// </summary>
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        void Delete(ParameterGroupId parameterGroupId);
    }
}

using SelroLia.DOCs.Data;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using ObjectVersion = SelroLia.DOCs.FullTextSearch.Domain.Models.Objects.ObjectVersion;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    /// <summary>
    /// Определяет интерфейс репозитория для объектов.
    /// </summary>
    public interface IObjectRepository
    {
        /// <summary>
        /// Получает данные объекта по версии объекта и группе параметров.
        /// </summary>
        /// <param name="objectVersion">Версия объекта.</param>
        /// <param name="parameterGroup">Группа параметров.</param>
        /// <returns>Данные объекта.</returns>
        ObjectData GetById(ObjectVersion objectVersion, ParameterGroup parameterGroup);
    }
}

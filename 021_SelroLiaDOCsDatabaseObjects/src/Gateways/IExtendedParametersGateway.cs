using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using Res = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Предоставляет методы взаимодействия с расширенными параметрами
    /// </summary>
    public interface IExtendedParametersGateway : IParametersGateway, IDatabaseGatewayRequired
    {
        /// <summary>
        /// Добавляет расширенный параметр в параметрическую группу
        /// </summary>
        /// <param name="parameterId">Идентификатор расширенного параметра</param>
        /// <param name="parameterGroupId">Идентификатор параметрической группы</param>
        /// <param name="classId">Идентификатор класса, для которого устанавливается связь параметра и группы</param>
        /// <returns>Информация о добавленном параметре</returns>
        /// <exception cref="ArgumentException">
        ///     Если параметр или группа не существуют
        ///     Если указанного класса нет в иерархии классов для справочника параметрической группы
        /// </exception>
        ExtendedParameterInfo AttachExtendedParameterToGroup(int parameterId, int parameterGroupId, int classId);

        /// <summary>
        /// Удаляет связь между расширенным параметром и параметрической группой объектов
        /// </summary>
        /// <param name="parameterId">Идентификатор расширенного параметра</param>
        /// <param name="parameterGroupId">Идентификатор удаляемой параметрической группы</param>
        /// <param name="classId">
        ///     Идентификатор класса объектов, для которых устанавливалась группа при подключении.
        ///     Если был передан 0, то сравнение с полем ID в таблице класса происходить не должно.
        /// </param>
        /// <returns>true, если в результате выполнения возникли изменения</returns>
        /// <exception cref="ArgumentException">
        ///     Если параметра с таким идентификатором нет,
        ///     Если параметрической группы с заданным идентификатором нет
        /// </exception>
        bool DetachExtendedParameterFromGroup(int parameterId, int parameterGroupId, int classId);

        /// <summary>
        /// Получение информации о расширенном параметре по его идентификатору
        /// </summary>
        /// <param name="parameterId">Идентификатор расширенного параметра</param>
        /// <returns>
        ///     В случае положительного результата выполнения команды возвращает <see cref="ExtendedParameterInfo" />,
        ///     описывающий расширенный параметр.
        ///     Если параметра с таким идентификатором не существует, то возвращается значение null
        /// </returns>
        ExtendedParameterInfo GetExtendedParameterInfo(int parameterId);

        /// <summary>
        /// Возвращает псевдонимную информацию о параметре по его идентификатору
        /// </summary>
        /// <param name="aliasedParameterId">Идентификатор псевдонимного параметра</param>
        /// <returns><see cref="AliasedParameterInfo" />, если псевдоним найден, иначе значение null</returns>
        AliasedParameterInfo GetAliasedParameterInfo(int aliasedParameterId);

        /// <summary>
        /// Получение информации о расширенном параметре по его идентификатору
        /// </summary>
        /// <param name="parameterIds">Список идентификаторов расширенных параметров</param>
        ParameterInfoCollection GetExtendedParametersInfo(IEnumerable<int> parameterIds);

        /// <summary>
        /// Получение значений расширенного параметра для текущего сеанса
        /// </summary>
        /// <returns>
        ///     В случае положительного результата выполнения команды возвращает <see cref="ParameterInfoCollection" />,
        ///     содержащий описания расширенных параметров.
        /// </returns>
        ParameterInfoCollection GetExtendedParameters();

        /// <summary>
        /// Чтение расширенных параметров из базы данных.
        /// </summary>
        ParameterInfoCollection ReadExtendedParameters();

        /// <summary>
        /// Загрузка псевдонимов расширенных параметров.
        /// </summary>
        List<ExtendedParameterReferenceLink> ReadExtendedParametersAliases();
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using Res = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Both GetParameter and TryGetParameter document null when nothing is found; a caller needing
    /// a guaranteed value must check for null.
    /// </summary>
    public interface IParametersGateway : IDatabaseGatewayRequired
    {
        /// <summary>
        /// Возвращает базовый класс для работы с таблицами параметров.
        /// </summary>
        Gateway Gateway { get; }

        IParameterListValuesGateway ListValuesGateway { get; }

        ParameterRangesGateway RangesGateway { get; }

        /// <summary>
        /// Получение описания типа параметра по его идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор типа параметра</param>
        ParameterInfoType GetParameterInfoType(int id);

        /// <summary>
        /// Получение описания типа параметра по его идентификатору.
        /// </summary>
        /// <param name="key">Ключ типа параметра</param>
        ParameterInfoType GetParameterInfoType(GuidKey key);

        /// <summary>
        /// Чтение описания параметра по его идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор параметра</param>
        /// <returns>Найденный параметр или null</returns>
        ParameterInfo GetParameter(int id);

        /// <summary>
        /// Сохраняет информацию о параметре в БД.
        /// </summary>
        /// <returns>Идентификатор остуствующего параметра</returns>
        int SaveParameterInfo(ParameterInfo info);

        /// <summary>
        /// Сохраняет множество списочных значений для заданного параметра.
        /// </summary>
        /// <param name="parameterId">Идентификатор параметра</param>
        /// <param name="values">Список списочных значений</param>
        void SaveListValues(int parameterId, ParameterListValueCollection values);

        /// <summary>
        /// Удаляет информацию о параметре из БД.
        /// </summary>
        void DeleteParameterInfo(int parameterId);

        /// <summary>
        /// Чтение параметров группы.
        /// </summary>
        /// <param name="group">Идентификатор группы</param>
        ParameterInfoCollection GetGroupParameters(int group);

        /// <summary>
        /// Чтение параметров группы.
        /// </summary>
        /// <param name="groups">Множество групп</param>
        Dictionary<int, ParameterInfoCollection> GetGroupParameters(IEnumerable<int> groups);

        /// <summary>
        /// The name says this read goes past the cache, so it reflects the database even when
        /// cached data is stale.
        /// </summary>
        ParameterInfo GetNotCachedParameter(Guid guid);

        /// <summary>
        /// Чтение описания параметра по его идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор параметра</param>
        /// <returns>Найденный параметр или null</returns>
        ParameterInfo TryGetParameter(int id);

        /// <summary>
        /// Чтение описания параметра по его идентификатору.
        /// </summary>
        /// <param name="guid">Глобальный идентификатор параметра</param>
        /// <returns>Найденный параметр или null</returns>
        ParameterInfo TryGetParameter(Guid guid);

        /// <summary>
        /// This overload takes no filter and returns every parameter.
        /// </summary>
        ParameterInfoCollection GetParameters();

        /// <summary>
        /// Parameters are looked up by numeric id in this overload and by guid in the next one.
        /// </summary>
        ParameterInfoCollection GetParameters(IEnumerable<int> ids);

        ParameterInfoCollection GetParameters(IEnumerable<Guid> guids);
    }
}

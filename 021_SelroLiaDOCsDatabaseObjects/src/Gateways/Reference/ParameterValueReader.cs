using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

using OperationType = SelroLia.DOCs.Data.Search.OperationType;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    /// <summary>
    /// Содержит методы для чтения информации, которая хранится для параметров объектов справочника.
    /// </summary>
    internal static class ParameterValueReader
    {
        /// <summary>
        /// Возвращает значение параметра объекта справочника метаданных.
        /// </summary>
        /// <param name="gateway"><see cref="ReferenceGateway"/>, с которым ведётся работа.</param>
        /// <param name="objectId">Идентификатор объекта справочника, для которого требуется получить значение параметра.</param>
        /// <param name="loadVersion">Версия объекта справочника, для которой требуется получить значение параметра.</param>
        /// <param name="parameterId">Идентификатор параметра, значение которого требуется получить.</param>
        public static DynamicData GetParameterValue(ReferenceGateway gateway, Int32 objectId, Int32 loadVersion, Int32 parameterId)
        {
            // Returns null when nothing can be read, or the first value in the dictionary for the
            // single requested parameter.
            return GetParameterValues(gateway, objectId, loadVersion, new[] { parameterId })?.Values?.FirstOrDefault();
        }

        /// <summary>
        /// Возвращает значение параметров объекта справочника метаданных.
        /// </summary>
        /// <param name="gateway"><see cref="ReferenceGateway"/>, с которым ведётся работа.</param>
        /// <param name="objectId">Идентификатор объекта справочника, для которого требуется получить значение параметров.</param>
        /// <param name="loadVersion">Версия объекта справочника, для которой требуется получить значение параметров.</param>
        /// <param name="parameterIds">Коллекция идентификаторов параметров, значения которых требуется получить.</param>
        public static Dictionary<int, DynamicData> GetParameterValues(ReferenceGateway gateway, Int32 objectId, Int32 loadVersion, Int32[] parameterIds)
        {
            ArgumentsValidator.ThrowIfGatewayIsNull(gateway, nameof(gateway));
            
            // A null or empty id list returns null, not an empty dictionary.
            if(parameterIds.IsNullOrEmpty())
                return null;

            using (new DatabaseSession(gateway.Database))
            {
                Dictionary<int, ParameterValueReadInfo> filteredByParameterIds = null;
                // Only the requested parameters the query can read end up in
                // filteredByParameterIds; when none are left, null is returned.
                var query = BaseParameterValueReader.GetParametersValueQuery(gateway, objectId, parameterIds, out filteredByParameterIds);

                if (query == null || filteredByParameterIds.IsNullOrEmpty())
                    return null;

                query.Where.AddTerm(gateway.Group, SystemFields.Id, OperationType.Equal, objectId);

                // The query is limited to one row for the given object and version.
                query.Top = 1;
                
                // Access rights are not checked here, and rows marked deleted are still read, so a
                // value can be fetched for any version, including a deleted object.
                gateway.AddAdditionalTerms(    gateway.Group, 
                                               gateway.Alias( gateway.Group ), 
                                               query,         query.Where, 
                                               gateway.SupportsDesktop, 
                                               AccessRightsMode.None, 
                                               DeletedLoadSettings.Load,
                                               null,
                                               loadVersion);

                return BaseParameterValueReader.Read(query, filteredByParameterIds, parameterIds);
            }
        }
    }
}

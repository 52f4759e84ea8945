using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using ParameterActivityStatus = SelroLia.DOCs.Model.Structure.ParameterActivityStatus;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Предоставляет доступ к дополнительным параметрам.
    /// </summary>
    internal static class ExtendedParametersReader
    {
        /// <summary>
        /// Возвращает все дополнительные параметры.
        /// </summary>
        /// 
        /// <returns> Объект <see cref="ParameterInfoCollection"/>, представляющий коллекцию всех дополнительных параметров. </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="parametersGateway"/> имеет значение <see langword="null"/>.</para>
        /// </exception>
        internal static ParameterInfoCollection GetParameters(IParametersGateway parametersGateway)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);

            var selectParameters = ExtendedParametersReaderQueries.BuildSelectGroupParametersQuery(parametersGateway.Database);

            return ReadParameters(parametersGateway, selectParameters);
        }

        /// <summary>
        /// Возвращает коллекцию дополнительных параметров по списку их идентификаторов.
        /// </summary>
        /// 
        /// <param name="ids"> Коллекция идентификаторов. </param>
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// 
        /// <returns>
        /// Объект <see cref="ParameterInfoCollection"/> с запрошенными дополнительными параметрами.
        /// </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="parametersGateway"/> имеет значение <see langword="null"/>.</para>
        /// <para><paramref name="ids"/> имеет значение <see langword="null"/>.</para>
        /// </exception>
        internal static ParameterInfoCollection GetParameters(IParametersGateway parametersGateway, IEnumerable<Int32> ids)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
            ArgumentsValidator.ThrowIfCollectionIsNull(ids, nameof(ids));

            // Only the identifiers missing from the cache are read from the database. A null
            // result is taken to mean that all of them are already cached, so no query runs.
            var parametersIdsNotInCache = ParameterInfoCache.GetParametersNotInCache(ids);

            if (parametersIdsNotInCache != null)
            {
                var selectParameters = ExtendedParametersReaderQueries.BuildSelectGroupParametersQuery(parametersGateway.Database);
                // The filter uses only the missing identifiers, so parameters already in the cache
                // are not read again. For example, with ids 1, 2 and 3 where 2 is cached, only 1
                // and 3 are queried.
                selectParameters.Where.AddOneOfTerm(
                    Fields.ExtendedParameters.PK,
                    parametersIdsNotInCache);
                selectParameters.AddOrder(Fields.ExtendedParameters.PK);
                
                // The returned collection is discarded. ReadParameters puts the rows into the
                // cache, and the result is then built from the cache.
                ReadParameters(parametersGateway, selectParameters);
            }

            // The result is always taken from the cache, so it holds both the entries that were
            // cached before and the ones just read. An identifier that the database does not have
            // is left to the cache's own handling.
            return ParameterInfoCache.GetParameters(ids);
        }

        /// <summary>
        /// Возвращает коллекцию дополнительных параметров по списку их глобальных идентификаторов.
        /// </summary>
        /// 
        /// <param name="guids"> Коллекция глобальных идентификаторов. </param>
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// 
        /// <returns>
        /// Объект <see cref="ParameterInfoCollection"/> с запрошенными дополнительными параметрами.
        /// </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="parametersGateway"/> имеет значение <see langword="null"/>.</para>
        /// <para><paramref name="guids"/> имеет значение <see langword="null"/>.</para>
        /// </exception>
        internal static ParameterInfoCollection GetParameters(IParametersGateway parametersGateway, IEnumerable<Guid> guids)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
            ArgumentsValidator.ThrowIfCollectionIsNull(guids, nameof(guids));

            var parametersGuidsNotInCache = ParameterInfoCache.GetParametersNotInCache(guids);

            // Unlike the overload for integer identifiers, this one tests Count and not null, so
            // the cache must return a collection here.
            if (parametersGuidsNotInCache.Count > 0)
            {
                var selectParameters = ExtendedParametersReaderQueries.BuildSelectGroupParametersQuery(parametersGateway.Database);
                selectParameters.Where.AddOneOfTerm(
                    Fields.ExtendedParameters.GlobalId,
                    parametersGuidsNotInCache);
                selectParameters.AddOrder(Fields.ExtendedParameters.PK);
                
                // The result comes back through the cache only, as in the overload for integer
                // identifiers.
                ReadParameters(parametersGateway, selectParameters);
            }

            return ParameterInfoCache.GetParameters(guids);
        }

        /// <summary>
        /// Возвращает все параметры, которые принадлежат группе.
        /// </summary>
        /// 
        /// <param name="groupId"> Идентификатор группы. </param>
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// 
        /// <returns> Объект <see cref="ParameterInfoCollection"/>, представляющий коллекцию дополнительных параметров. </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="parametersGateway"/> имеет значение <see langword="null"/>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Параметр <paramref name="groupId"/> равен 0.
        /// </exception>
        internal static ParameterInfoCollection GetGroupParameters(IParametersGateway parametersGateway, Int32 groupId)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
            ArgumentsValidator.ThrowIfGroupIdIsZero(groupId);

            var gateway = parametersGateway.Database;

            var selectParameters = ExtendedParametersReaderQueries.BuildSelectGroupParametersQuery(gateway, groupId);

            ParameterInfoCollection parametersInfo;
            // The session spans the reader, the list values and the aliases, so that all three
            // reads share one database session.
            using (_ = new DatabaseSession(gateway))
            {
                // The reader is disposed before the list values and aliases are read, so those
                // follow-up queries do not run while this reader is still open.
                using (var reader = selectParameters.ExecuteReader())
                {
                    parametersInfo = ReadParameterInfoCollection(reader);
                }

                parametersGateway.ListValuesGateway.ReadListValues(parametersInfo);

                ParametersAliasesReader.ReadParametersAliases(gateway, parametersInfo);

                // The entries are cached only after the list values and aliases are filled, so the
                // cache never holds half-read parameters.
                ParameterInfoCache.Add(parametersInfo);
            }
            
            return parametersInfo;
        }

        /// <summary>
        /// Возвращает все параметры, которые принадлежат группам.
        /// </summary>
        /// 
        /// <param name="groups"> Список групп. </param>
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// 
        /// <returns> Словарь с ключами-группами и значениями-параметрами.</returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="parametersGateway"/> имеет значение <see langword="null"/>.</para>
        /// <para><paramref name="groups"/> имеет значение <see langword="null"/>.</para>
        /// </exception>
        internal static Dictionary<Int32, ParameterInfoCollection> GetGroupParameters(
            IParametersGateway parametersGateway,
            IEnumerable<Int32> groups)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
            ArgumentsValidator.ThrowIfCollectionIsNull(groups, nameof(groups));

            var gateway = parametersGateway.Database;

            var parametersGroups = new Dictionary<Int32, ParameterInfoCollection>();

            // An empty list returns an empty dictionary and does not go to the database.
            if (!groups.Any())
            {
                return parametersGroups;
            }

            var selectParameters = ExtendedParametersReaderQueries.BuildSelectGroupParametersQuery(gateway, groups);

            List<ParameterInfo> parameters;
            using (_ = new DatabaseSession(gateway))
            {
                using (var reader = selectParameters.ExecuteReader())
                {
                    // Rows are grouped by their GroupId, and each parameter is also added to a
                    // flat list that is used for the list values and the cache.
                    parameters = ReadGroupParameters(reader, parametersGroups);
                }
            }

            // Unlike the other readers, this one loads list values after the session is closed.
            parametersGateway.ListValuesGateway.ReadListValues(parameters);

            // Aliases are read for the parameters of all groups. The final dictionary is then
            // built from that full collection, not from the grouped dictionary.
            var firstParameterCollection = parametersGroups.FirstOrDefault();
            // A null Value means no rows were returned. In that case the still-empty dictionary is
            // returned, and caching the empty list adds nothing.
            if (firstParameterCollection.Value == null)
            {
                ParameterInfoCache.Add(parameters);
                return parametersGroups;
            }

            var allParameters = new ParameterInfoCollection();
            foreach (var parameter in parameters)
            {
                allParameters.Add(parameter);
            }

            ParametersAliasesReader.ReadParametersAliases(gateway, allParameters);

            ParameterInfoCache.Add(parameters);

            // GroupParametersBuilder builds the result that is returned, so the dictionary filled
            // while reading serves only to detect whether any rows were read.
            return GroupParametersBuilder.Build(parametersGateway.Gateway, allParameters, groups);
        }

        /// <summary>
        /// Возвращает дополнительный параметр по его идентификатору.
        /// </summary>
        /// 
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// <param name="id">Идентификатор запрашиваемого дополнительного параметра.</param>
        /// 
        /// <returns> Объект <see cref="ParameterInfo"/>, представляющий запрошенный дополнительный параметр. </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Параметр <paramref name="parametersGateway"/> имеет значение <see langword="null"/>.
        /// </exception>
        internal static ExtendedParameterInfo GetNotCachedParameter(IParametersGateway parametersGateway, Int32 id)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);

            // An identifier of zero returns null before the database is touched, because the query
            // builder would throw on zero.
            if (id == 0)
            {
                return null;
            }

            var databaseGateway = parametersGateway.Database;
            var selectParameter = ExtendedParametersReaderQueries.BuildGetNotCachedParameterQuery(databaseGateway, id);

            // This path never adds the parameter to the cache, so each call reads it fresh from
            // the database.
            using (_ = new DatabaseSession(databaseGateway))
            {
                using (var reader = selectParameter.ExecuteReader())
                {
                    return ReadNotCachedParameter(parametersGateway, reader);
                }
            }
        }

        /// <summary>
        /// Возвращает дополнительный параметр по его глобальному идентификатору.
        /// </summary>
        /// 
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// <param name="guid">Глобальный идентификатор запрашиваемого дополнительного параметра.</param>
        /// 
        /// <returns> Объект <see cref="ParameterInfo"/>, представляющий запрошенный дополнительный параметр. </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Параметр <paramref name="parametersGateway"/> имеет значение <see langword="null"/>.
        /// </exception>
        internal static ExtendedParameterInfo GetNotCachedParameter(IParametersGateway parametersGateway, Guid guid)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);

            // An empty Guid returns null before any query is made, because the query builder
            // rejects it.
            if (guid == Guid.Empty)
            {
                return null;
            }

            var databaseGateway = parametersGateway.Database;
            var selectParameter = ExtendedParametersReaderQueries.BuildGetNotCachedParameterQuery(databaseGateway, guid);

            using (_ = new DatabaseSession(databaseGateway))
            {
                using (var reader = selectParameter.ExecuteReader())
                {
                    return ReadNotCachedParameter(parametersGateway, reader);
                }
            }
        }

        /// <summary>
        /// Возвращает дополнительный параметр в случае, если он содержится в кеше или существует в базе данных.
        /// При отсутствии параметра в кеше и в базе данных, возвращает <see langword="null"/>
        /// </summary>
        /// 
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// <param name="id">Идентификатор запрашиваемого дополнительного параметра.</param>
        /// 
        /// <returns> Объект <see cref="ParameterInfo"/>, представляющий запрошенный дополнительный параметр. </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Параметр <paramref name="parametersGateway"/> имеет значение <see langword="null"/>.
        /// </exception>
        internal static ExtendedParameterInfo TryGetParameter(IParametersGateway parametersGateway, Int32 id)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);

            if (id == 0)
            {
                return null;
            }

            // A cache hit is returned without a database call. The type pattern skips cached
            // entries that are not ExtendedParameterInfo and goes on to the database read.
            if (ParameterInfoCache.Find(id) is ExtendedParameterInfo parameterInfo)
            {
                ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(parameterInfo);

                return parameterInfo;
            }

            var databaseGateway = parametersGateway.Database;
            var selectParameter = ExtendedParametersReaderQueries.BuildSelectGroupParametersQuery(databaseGateway);
            // The query is filtered on the primary key, so at most one row is expected and only
            // the first one is read.
            selectParameter.Where.AddTerm(Fields.ExtendedParameters.PK, "=", id);

            using (_ = new DatabaseSession(databaseGateway))
            {
                using (var reader = selectParameter.ExecuteReader())
                {
                    // If no row is found, null is returned and nothing is cached.
                    if (!reader.Read())
                    {
                        return null;
                    }

                    parameterInfo = ReadParameterInfo(reader);
                }

                // List values are queried only for parameters that have a value list, which saves
                // a round trip for parameters that do not.
                if (parameterInfo.ListType != ParameterValueListType.None)
                {
                    parametersGateway.ListValuesGateway.ReadListValues(new[] { parameterInfo });
                }

                ParametersAliasesReader.ReadParameterAliases(databaseGateway, parameterInfo);

                // The parameter is cached only after its list values and aliases are filled.
                ParameterInfoCache.Add(parameterInfo);

                return parameterInfo;
            }
        }

        /// <summary>
        /// Возвращает дополнительный параметр в случае, если он содержится в кеше или существует в базе данных.
        /// При отсутствии параметра  в кеше и в базе данных, возвращает <see langword="null"/>
        /// </summary>
        /// 
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// <param name="guid">Глобальный идентификатор запрашиваемого дополнительного параметра.</param>
        /// 
        /// <returns> Объект <see cref="ParameterInfo"/>, представляющий запрошенный дополнительный параметр. </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Параметр <paramref name="parametersGateway"/> имеет значение <see langword="null"/>.
        /// </exception>
        internal static ExtendedParameterInfo TryGetParameter(IParametersGateway parametersGateway, Guid guid)
        {
            ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);

            if (guid == Guid.Empty)
            {
                return null;
            }

            // The cache is checked by GUID first, as in the overload for integer identifiers.
            if (ParameterInfoCache.Find(guid) is ExtendedParameterInfo parameterInfo)
            {
                ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(parameterInfo);

                return parameterInfo;
            }

            var databaseGateway = parametersGateway.Database;
            var selectParameter = ExtendedParametersReaderQueries.BuildSelectGroupParametersQuery(databaseGateway);
            // The GUID is passed through Escape before it is put into the query text, unlike the
            // integer identifier.
            selectParameter.Where.AddTerm(
                Fields.ExtendedParameters.GlobalId,
                "=",
                selectParameter.Escape(guid));

            using (_ = new DatabaseSession(databaseGateway))
            {
                using (var reader = selectParameter.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    parameterInfo = ReadParameterInfo(reader);
                }

                // List values are read only when the parameter has a value list.
                if (parameterInfo.ListType != ParameterValueListType.None)
                {
                    parametersGateway.ListValuesGateway.ReadListValues(new[] { parameterInfo });
                }

                ParametersAliasesReader.ReadParameterAliases(databaseGateway, parameterInfo);

                ParameterInfoCache.Add(parameterInfo);

                return parameterInfo;
            }
        }

        /// <summary>
        /// Возвращает объекты <see cref="ParameterInfo"/> для результата запроса на получение дополнительных параметров.
        /// </summary>
        /// 
        /// <param name="parametersGateway"> Объект-шлюз, предоставляющий соединение с базой. </param>
        /// <param name="selectParameters">Построенный запрос, по которому выполняем выборку из базы.</param>
        /// 
        /// <returns> Объект <see cref="ParameterInfo"/>, представляющий запрошенный дополнительный параметр. </returns>
        private static ParameterInfoCollection ReadParameters(
            IParametersGateway parametersGateway,
            SelectQueryBuilder selectParameters)
        {
            // All calls share one session, so the list values and aliases are read within the same
            // session as the main query.
            var gateway = parametersGateway.Database;

            ParameterInfoCollection parametersInfo;
            using (_ = new DatabaseSession(gateway))
            {
                using (var reader = selectParameters.ExecuteReader())
                {
                    parametersInfo = ReadParameterInfoCollection(reader);
                }

                parametersGateway.ListValuesGateway.ReadListValues(parametersInfo);

                ParametersAliasesReader.ReadParametersAliases(gateway, parametersInfo);

                ParameterInfoCache.Add(parametersInfo);
            }

            return parametersInfo;
        }

        private static List<ParameterInfo> ReadGroupParameters(
            DbDataReader reader,
            Dictionary<Int32, ParameterInfoCollection> groupParameters)
        {
            var parameters = new List<ParameterInfo>();

            while (reader.Read())
            {
                var info = ReadParameterInfo(reader);

                // A group's collection is created the first time one of its parameters appears.
                // Groups that have no rows get no key.
                if (!groupParameters.TryGetValue(info.GroupId, out var parameterInfoCollection))
                {
                    parameterInfoCollection = new ParameterInfoCollection();
                    groupParameters[info.GroupId] = parameterInfoCollection;
                }

                parameterInfoCollection.Add(info);

                parameters.Add(info);
            }

            return parameters;
        }

        private static ParameterInfoCollection ReadParameterInfoCollection(DbDataReader reader)
        {
            var info = new ParameterInfoCollection();
            // A null reader gives an empty collection instead of an exception.
            if (reader != null)
            {
                while (reader.Read())
                {
                    var parameterInfo = ReadParameterInfo(reader);
                    info.Add(parameterInfo);
                }
            }

            return info;
        }

        private static ExtendedParameterInfo ReadParameterInfo(DbDataReader reader)
        {
            // The type is first set to ExtendedParameter and then overwritten from the
            // Discriminator column in FillParameterInfo.
            var info = new ExtendedParameterInfo(ParameterTypeId.NVarChar);
            FillParameterInfo(reader, info);

            return info;
        }

        private static void FillParameterInfo(DbDataReader reader, ExtendedParameterInfo info)
        {
            // Columns are read by their ordinal, cast from the Fields.ExtendedParameters enum.
            // This works only if AddParameterFields adds the fields in enum order starting at
            // zero, so reordering the enum or the select list breaks every read.
            info.Key.Id = reader.GetInt32((Int32)Fields.ExtendedParameters.PK);
            info.Key.Guid = reader.GetGuid((Int32)Fields.ExtendedParameters.GlobalId);
            info.ParameterType = (ParameterTypeId)reader.GetInt32((Int32)Fields.ExtendedParameters.Discriminator);
            info.Caption = reader.GetString((Int32)Fields.ExtendedParameters.Caption);
            info.Comment = reader.GetString((Int32)Fields.ExtendedParameters.Comment);
            info.Format = reader.GetString((Int32)Fields.ExtendedParameters.Format);
            info.DefaultValue = reader.GetString((Int32)Fields.ExtendedParameters.DefaultValue);
            info.Length = reader.GetInt32((Int32)Fields.ExtendedParameters.Length);
            // A null UnitGuid is mapped to Guid.Empty. The other string columns, apart from
            // PreviousState, are read without a null check, so a null value in them throws.
            info.UnitGuid = !reader.IsDBNull((Int32)Fields.ExtendedParameters.UnitGuid)
                                ? reader.GetGuid((Int32)Fields.ExtendedParameters.UnitGuid)
                                : Guid.Empty;
            info.ListType = (ParameterValueListType)reader.GetInt32((Int32)Fields.ExtendedParameters.ValuesMode);
            info.EditType = (ParameterEditType)reader.GetInt32((Int32)Fields.ExtendedParameters.EditMode);
            info.ActivityStatus = (ParameterActivityStatus)reader.GetInt32((Int32)Fields.ExtendedParameters.Activity);
            info.SystemType = (SystemObjectType)reader.GetInt32((Int32)Fields.ExtendedParameters.SystemType);
            info.CalculationType = (ParameterCalculationType)reader.GetInt32((Int32)Fields.ExtendedParameters.CalculableType);
            info.State = (ParameterInfo.States)reader.GetInt32((Int32)Fields.ExtendedParameters.State);
            info.ExtendedOptions = (ExtendedParameterInfoOptions)reader.GetInt32((Int32)Fields.ExtendedParameters.AdditionalParameterState);
            info.UserControl = reader.GetString((Int32)Fields.ExtendedParameters.UserControl);
            // A null PreviousState becomes an empty string.
            info.PreviousState = !reader.IsDBNull((Int32)Fields.ExtendedParameters.PreviousState)
                                     ? reader.GetString((Int32)Fields.ExtendedParameters.PreviousState)
                                     : string.Empty;
        }

        private static ExtendedParameterInfo ReadNotCachedParameter(IParametersGateway parametersGateway, DbDataReader reader)
        {
            if (reader.Read())
            {
                var parameterInfo = ReadParameterInfo(reader);

                // The reader is closed before the list values and aliases are read, so those
                // queries do not run while it is open.
                reader.Close();

                if (parameterInfo.ListType != ParameterValueListType.None)
                {
                    parametersGateway.ListValuesGateway.ReadListValues(new[] { parameterInfo });
                }

                ParametersAliasesReader.ReadParameterAliases(parametersGateway.Database, parameterInfo);

                return parameterInfo;
            }

            return null;
        }
    }
}

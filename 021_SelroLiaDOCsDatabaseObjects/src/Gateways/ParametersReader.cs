/*
 * Loads parameter definitions from the Parameters system table into ParameterInfo objects and
 * registers them in ParameterInfoCache. Each entry point starts from
 * BuildSelectGroupParametersQuery, which selects every column the table can supply and fills a
 * fresh fieldsOrders dictionary mapping each field enum to its column position. FillParameterInfo
 * then reads every row by those positions, so the dictionary must come from the same query that
 * produced the reader. Queries run inside a DatabaseSession, and list values (plus ranges in the
 * multi-group read) are loaded through the gateway's sub-gateways only after the row reader is
 * closed. Cache-aware lookups check ParameterInfoCache first and query only what is missing, while
 * GetNotCachedParameter always queries and does not add its result to the cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;

using Fields = SelroLia.DOCs.DatabaseObjects.Fields;
using ParameterActivityStatus = SelroLia.DOCs.Model.Structure.ParameterActivityStatus;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Holds no state of its own: shared state lives in ParameterInfoCache, and each call builds
    /// its own fieldsOrders dictionary.
    /// </summary>
    static class ParametersReader
    {
        /// <summary>
        /// Reads every parameter of one group, loads their list values and caches them before
        /// returning the collection; a group with no rows yields an empty collection, which still
        /// goes through ReadListValues and the cache.
        /// </summary>
        internal static ParameterInfoCollection GetGroupParameters(IParametersGateway parametersGateway, int groupId)
        {
            // Filled by the query builder as columns are added, giving FillParameterInfo the
            // reader index of each field.
            Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
            SelectQueryBuilder query = BuildGetGroupParameters(parametersGateway.Database, groupId, fieldsOrders);

            ParameterInfoCollection parameters;

            using (new DatabaseSession(parametersGateway.Database))
            {
                using (DbDataReader reader = query.ExecuteReader())
                {
                    parameters = CreateParameterInfoCollection(reader, fieldsOrders);
                }

                // Runs after the reader's using block ends, so the first result set is already
                // disposed when the next query runs inside the same session.
                parametersGateway.ListValuesGateway.ReadListValues(parameters);
                ParameterInfoCache.Add(parameters);
            }

            return parameters;
        }

        /// <summary>
        /// Batch variant: one query for all requested groups, returning a dictionary keyed by group
        /// id; groups that have no parameters get no entry at all.
        /// </summary>
        internal static Dictionary<int, ParameterInfoCollection> GetGroupParameters(IParametersGateway parametersGateway, IEnumerable<int> groups)
        {
            Dictionary<int, ParameterInfoCollection> groupParameters = new Dictionary<int, ParameterInfoCollection>();

            // An empty group list returns the empty dictionary without building a query or opening
            // a session.
            if (!groups.Any())
                return groupParameters;

            Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
            DatabaseGateway database = parametersGateway.Database;
            SelectQueryBuilder query = BuildSelectGroupParametersQuery(database, groups, fieldsOrders);

            List<ParameterInfo> parameters;

            using (new DatabaseSession(database))
            {
                using (DbDataReader reader = query.ExecuteReader())
                {
                    // Fills groupParameters as a side effect and also returns every parameter in
                    // one flat list for the loaders below.
                    parameters = ReadGroupParameters(reader, groupParameters, fieldsOrders);
                }
            }

            // List values and ranges are loaded on the flat list after the session is disposed; it
            // holds the same instances as the dictionary's collections, so the returned dictionary
            // sees the loaded data.
            parametersGateway.ListValuesGateway.ReadListValues(parameters);
            parametersGateway.RangesGateway.ReadRangesInfo(parameters);
            ParameterInfoCache.Add(parameters);

            return groupParameters;
        }

        /// <summary>
        /// Возвращает параметр по уникальному идентификатору, который не находится в кеше
        /// </summary>
        /// <param name="parametersGateway">Шлюз параметров</param>
        /// <param name="guid">Уникальный идентификатор параметра</param>
        /// <returns>Параметр</returns>
        internal static ParameterInfo GetNotCachedParameter(IParametersGateway parametersGateway, Guid guid)
        {
            // Guid.Empty is treated as "no parameter" and returns null without touching the
            // database.
            if (guid == Guid.Empty)
                return null;

            Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
            DatabaseGateway database = parametersGateway.Database;
            SelectQueryBuilder query = BuildGetNotCachedParameterQuery(database, guid, fieldsOrders);

            using (new DatabaseSession(database))
            {
                using (DbDataReader reader = query.ExecuteReader())
                {
                    // Yields null when no row matches; a found parameter is returned without being
                    // added to ParameterInfoCache.
                    return ReadNotCachedParameter(parametersGateway, reader, fieldsOrders);
                }
            }
        }

        /// <summary>
        /// Возвращает параметр по идентификатору, который не находится в кеше
        /// </summary>
        /// <param name="parametersGateway">Шлюз параметров</param>
        /// <param name="id">Идентификатор параметра</param>
        /// <returns>Параметр</returns>
        internal static ParameterInfo GetNotCachedParameter(IParametersGateway parametersGateway, int id)
        {
            // An id of 0 is treated as "no parameter" and returns null without a query.
            if (id == 0)
                return null;

            Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
            DatabaseGateway database = parametersGateway.Database;
            SelectQueryBuilder query = BuildGetNotCachedParameterQuery(database, id, fieldsOrders);

            using (new DatabaseSession(database))
            {
                using (DbDataReader reader = query.ExecuteReader())
                {
                    return ReadNotCachedParameter(parametersGateway, reader, fieldsOrders);
                }
            }
        }

        /// <summary>
        /// Cache first, database second: a cache hit returns immediately, otherwise one row is read
        /// by primary key, its list values are loaded if needed, and the result is cached.
        /// </summary>
        internal static ParameterInfo TryGetParameter(IParametersGateway parametersGateway, int id)
        {
            if (id == 0)
                return null;

            ParameterInfo parameter = ParameterInfoCache.Find(id);
            if (parameter != null)
            {
                // Only the cache path calls the validator, which may throw for the parameter it is
                // given; a parameter read from the database below is returned without this call.
                ExtendedParameterInfoValidator.ThrowIfExtendedParameter(parameter);
                return parameter;
            }

            Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
            DatabaseGateway database = parametersGateway.Database;
            SelectQueryBuilder query = BuildSelectGroupParametersQuery(database, fieldsOrders);
            query.Where.AddTerm(Fields.Parameters.PK, "=", id);

            using (new DatabaseSession(database))
            {
                using (DbDataReader reader = query.ExecuteReader())
                {
                    // No matching row returns null and leaves the cache unchanged.
                    if (!reader.Read())
                        return null;

                    parameter = ReadParameterInfo(reader, fieldsOrders);
                }

                // List values are loaded only when the parameter has a list type, whereas the
                // collection readers pass every parameter to ReadListValues.
                if (parameter.ListType != ParameterValueListType.None)
                    parametersGateway.ListValuesGateway.ReadListValues(new[] { parameter });

                // Caching here lets the next call with the same id return from the Find at the top
                // without a query.
                ParameterInfoCache.Add(parameter);
                return parameter;
            }
        }

        /// <summary>
        /// Same flow as the id overload, keyed by Guid, with the value passed through query.Escape
        /// before it is added to the filter.
        /// </summary>
        internal static ParameterInfo TryGetParameter(IParametersGateway parametersGateway, Guid guid)
        {
            if (guid == Guid.Empty)
                return null;

            ParameterInfo parameter = ParameterInfoCache.Find(guid);
            if (parameter != null)
            {
                ExtendedParameterInfoValidator.ThrowIfExtendedParameter(parameter);
                return parameter;
            }

            Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
            DatabaseGateway database = parametersGateway.Database;
            SelectQueryBuilder query = BuildSelectGroupParametersQuery(database, fieldsOrders);
            query.Where.AddTerm(Fields.Parameters.Guid, "=", query.Escape(guid));

            using (new DatabaseSession(database))
            {
                using (DbDataReader reader = query.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;

                    parameter = ReadParameterInfo(reader, fieldsOrders);
                }

                if (parameter.ListType != ParameterValueListType.None)
                    parametersGateway.ListValuesGateway.ReadListValues(new[] { parameter });

                ParameterInfoCache.Add(parameter);
                return parameter;
            }
        }

        /// <summary>
        /// Reads the whole table with no filter, loading list values for every parameter and
        /// caching all of them.
        /// </summary>
        internal static ParameterInfoCollection GetParameters(IParametersGateway parametersGateway)
        {
            Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
            SelectQueryBuilder query = BuildSelectGroupParametersQuery(parametersGateway.Database, fieldsOrders);

            return ReadParameters(parametersGateway, query, fieldsOrders);
        }

        /// <summary>
        /// Queries only the ids the cache does not hold, then builds the result from the cache, so
        /// cached entries and freshly read ones are merged into one collection.
        /// </summary>
        internal static ParameterInfoCollection GetParameters(IParametersGateway parametersGateway, IEnumerable<int> ids)
        {
            var parametersNotInCache = ParameterInfoCache.GetParametersNotInCache(ids);

            // The query runs only when GetParametersNotInCache returns a non-null result.
            if (parametersNotInCache != null)
            {
                Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
                SelectQueryBuilder query = BuildSelectGroupParametersQuery(parametersGateway.Database, fieldsOrders);
                query.Where.AddOneOfTerm(Fields.Parameters.PK, parametersNotInCache);
                query.AddOrder(Fields.Parameters.PK);
                // The returned collection is discarded; its only effect that matters here is
                // filling the cache read on the next line.
                ReadParameters(parametersGateway, query, fieldsOrders);
            }

            return ParameterInfoCache.GetParameters(ids);
        }

        internal static ParameterInfoCollection GetParameters(IParametersGateway parametersGateway, IEnumerable<Guid> guids)
        {
            var parametersNotInCache = ParameterInfoCache.GetParametersNotInCache(guids);

            // The query runs only when at least one Guid is missing from the cache.
            if (parametersNotInCache.Count > 0)
            {
                Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>();
                SelectQueryBuilder query = BuildSelectGroupParametersQuery(parametersGateway.Database, fieldsOrders);
                query.Where.AddOneOfTerm(Fields.Parameters.Guid, parametersNotInCache);
                query.AddOrder(Fields.Parameters.PK);
                ReadParameters(parametersGateway, query, fieldsOrders);
            }

            return ParameterInfoCache.GetParameters(guids);
        }

        /// <summary>
        /// Splits rows into per-group collections while keeping a flat list of all of them; for
        /// rows with GroupId 5, 5, 7 the dictionary becomes {5: [a, b], 7: [c]} and the list [a, b,
        /// c].
        /// </summary>
        private static List<ParameterInfo> ReadGroupParameters(DbDataReader reader, Dictionary<int, ParameterInfoCollection> groupParameters, Dictionary<Enum, int> fieldsOrders)
        {
            var parameters = new List<ParameterInfo>();

            while (reader.Read())
            {
                var parameter = ReadParameterInfo(reader, fieldsOrders);
                // The first row of each group creates that group's collection; later rows append
                // to it in reader order.
                if (!groupParameters.TryGetValue(parameter.GroupId, out var parameters1))
                {
                    parameters1 = new ParameterInfoCollection();
                    groupParameters[parameter.GroupId] = parameters1;
                }

                parameters1.Add(parameter);

                parameters.Add(parameter);
            }

            return parameters;
        }

        /// <summary>
        /// Reads only the first row; any further rows are ignored.
        /// </summary>
        private static ParameterInfo ReadNotCachedParameter(IParametersGateway parametersGateway, DbDataReader reader, Dictionary<Enum, int> fieldsOrders)
        {
            if (reader.Read())
            {
                var parameter = ReadParameterInfo(reader, fieldsOrders);

                // Closes the reader before ReadListValues issues another query; the caller's using
                // block later disposes the already closed reader.
                reader.Close();

                //непустую коллекцию возможных значений подгрузим сразу
                if (parameter.ListType != ParameterValueListType.None)
                    parametersGateway.ListValuesGateway.ReadListValues(new[] { parameter });

                return parameter;
            }

            return null;
        }

        /// <summary>
        /// Создает коллекцию объектов параметров, используя данные из устоновленного Reader.
        /// </summary>
        /// <param name="reader">Устоновленный ридер ИБД</param>
        /// <param name="fieldsOrders">Вспомогательный словарь, содержащий пары имя поля - номер поля в Reader'е</param>
        /// <returns>Коллекция объектов параметров</returns>
        private static ParameterInfoCollection CreateParameterInfoCollection(DbDataReader reader, Dictionary<Enum, int> fieldsOrders)
        {
            ParameterInfoCollection parameters = new ParameterInfoCollection();

            // A null reader yields an empty collection instead of an exception.
            if (reader != null)
            {
                while (reader.Read())
                {
                    parameters.Add(ReadParameterInfo(reader, fieldsOrders));
                }
            }

            return parameters;
        }

        /// <summary>
        /// Создает коллекцию объектов параметров, используя данные из устоновленного Reader.
        /// </summary>
        /// <param name="reader">Устоновленный ридер ИБД</param>
        /// <param name="fieldsOrders">Вспомогательный словарь, содержащий пары имя поля - номер поля в Reader'е</param>
        /// <returns>Коллекция объектов параметров</returns>
        private static ParameterInfoCollection ReadParameterInfoCollection(DbDataReader reader, Dictionary<Enum, int> fieldsOrders)
        {
            ParameterInfoCollection parameters = new ParameterInfoCollection();

            // Used by ReadParameters; a null reader yields an empty collection, otherwise one
            // ParameterInfo is added per row in reader order.
            if (reader != null)
            {
                while (reader.Read())
                {
                    var parameter = ReadParameterInfo(reader, fieldsOrders);
                    parameters.Add(parameter);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Создает объект параметра, используя данные из устоновленного Reader.
        /// </summary>
        /// <param name="reader">Устоновленный ридер ИБД</param>
        /// <param name="fieldsOrders">Вспомогательный словарь, содержащий пары имя поля - номер поля в Reader'е</param>
        /// <returns>Объект параметра</returns>
        private static ParameterInfo ReadParameterInfo(DbDataReader reader, Dictionary<Enum, int> fieldsOrders)
        {
            ParameterInfo parameter = new ParameterInfo();

            FillParameterInfo(reader, parameter, fieldsOrders);

            return parameter;
        }

        /// <summary>
        /// Заполняет объект параметра, используя данные из устоновленного Reader.
        /// </summary>
        /// <param name="reader">Устоновленный ридер ИБД</param>
        /// <param name="parameter">Параметр, заполняемый данными из ридера</param>
        /// <param name="fieldsOrders">Вспомогательный словарь, содержащий пары имя поля - номер поля в Reader'е</param>
        private static void FillParameterInfo(DbDataReader reader, ParameterInfo parameter, Dictionary<Enum, int> fieldsOrders)
        {
            // Mandatory columns are read through the dictionary indexer, so if AddParameterFields
            // skipped one of them the lookup throws KeyNotFoundException.
            parameter.Key.Id = reader.GetInt32(fieldsOrders[Fields.Parameters.PK]);
            parameter.Key.Guid = reader.GetGuid(fieldsOrders[Fields.Parameters.Guid]);
            parameter.GroupId = reader.GetInt32(fieldsOrders[Fields.Parameters.GroupID]);
            parameter.FieldName = reader.GetString(fieldsOrders[Fields.Parameters.FieldName]);
            // Integer codes are cast straight to the enum types, with no check that the value is a
            // defined member.
            parameter.ParameterType = (ParameterTypeId)reader.GetInt32(fieldsOrders[Fields.Parameters.Type]);
            parameter.Caption = reader.GetString(fieldsOrders[Fields.Parameters.Caption]);
            parameter.Comment = reader.GetString(fieldsOrders[Fields.Parameters.Comment]);
            // Integer flags become booleans: 0 is false, any other value is true.
            parameter.IsRequired = reader.GetInt32(fieldsOrders[Fields.Parameters.Required]) != 0;
            parameter.DefaultValue = reader.GetString(fieldsOrders[Fields.Parameters.DefaultValue]);
            parameter.IsVisible = reader.GetInt32(fieldsOrders[Fields.Parameters.Visible]) != 0;
            parameter.Nullable = reader.GetInt32(fieldsOrders[Fields.Parameters.Nullable]) != 0;
            parameter.EditType = (ParameterEditType)reader.GetInt32(fieldsOrders[Fields.Parameters.Editable]);
            parameter.Length = reader.GetInt32(fieldsOrders[Fields.Parameters.Length]);
            parameter.Format = reader.GetString(fieldsOrders[Fields.Parameters.Format]);
            parameter.ListType = (ParameterValueListType)reader.GetInt32(fieldsOrders[Fields.Parameters.ListType]);
            parameter.IsIndexed = reader.GetInt32(fieldsOrders[Fields.Parameters.Indexed]) != 0;
            parameter.ActivityStatus = (ParameterActivityStatus)reader.GetInt32(fieldsOrders[Fields.Parameters.ActivityStatus]);
            // Optional column: a column absent from the query or a NULL value both give
            // Guid.Empty.
            parameter.UnitGuid = !fieldsOrders.ContainsKey(Fields.Parameters.UnitGuid) || reader.IsDBNull(fieldsOrders[Fields.Parameters.UnitGuid]) ? Guid.Empty : reader.GetGuid(fieldsOrders[Fields.Parameters.UnitGuid]);
            parameter.SystemType = (SystemObjectType)reader.GetInt32(fieldsOrders[Fields.Parameters.SystemType]);
            parameter.CalculationType = (ParameterCalculationType)reader.GetInt32(fieldsOrders[Fields.Parameters.CalculationType]);
            parameter.State = (ParameterInfo.States)reader.GetInt32(fieldsOrders[Fields.Parameters.State]);
            parameter.UserControl = reader.GetString(fieldsOrders[Fields.Parameters.UserControl]);
            parameter.CertificateGuid = !fieldsOrders.ContainsKey(Fields.Parameters.CertificateGuid) || reader.IsDBNull(fieldsOrders[Fields.Parameters.CertificateGuid]) ? Guid.Empty : reader.GetGuid(fieldsOrders[Fields.Parameters.CertificateGuid]);
            // A missing column or NULL value gives string.Empty rather than null.
            parameter.PreviousState = !fieldsOrders.ContainsKey(Fields.Parameters.PreviousState) || reader.IsDBNull(fieldsOrders[Fields.Parameters.PreviousState]) ? string.Empty : reader.GetString(fieldsOrders[Fields.Parameters.PreviousState]);
            // A missing column gives false; when the column is present its value is read with no
            // NULL check.
            parameter.IsFullTextSearchEnabled = fieldsOrders.ContainsKey(Fields.Parameters.FullTextSearch) && reader.GetInt32(fieldsOrders[Fields.Parameters.FullTextSearch]) != 0;
            // TryGetValue both tests that the column was selected and returns its position for the
            // NULL check and the read.
            parameter.NormalizedFieldName = fieldsOrders.TryGetValue(Fields.Parameters.NormalizedFieldName, out int position) && !reader.IsDBNull(position) ? reader.GetString(position) : null;

            // Normalizes so that NULL, a missing column and an empty string all end up as null;
            // for example "" becomes null.
            if (string.IsNullOrEmpty(parameter.NormalizedFieldName))
                parameter.NormalizedFieldName = null;

            // RangeId is set only when the column was selected; otherwise the value already on the
            // new ParameterInfo is left untouched.
            if (fieldsOrders.ContainsKey(Fields.Parameters.RangeID))
                parameter.RangeId = reader.GetInt32(fieldsOrders[Fields.Parameters.RangeID]);
        }

        /// <summary>
        /// Shared tail of the GetParameters overloads: runs the query, materializes all rows, loads
        /// their list values and caches them, all within one session.
        /// </summary>
        private static ParameterInfoCollection ReadParameters(IParametersGateway parametersGateway, SelectQueryBuilder selectParameters, Dictionary<Enum, int> fieldsOrders)
        {
            ParameterInfoCollection parameters;

            using (new DatabaseSession(parametersGateway.Database))
            {
                using (DbDataReader reader = selectParameters.ExecuteReader())
                {
                    parameters = ReadParameterInfoCollection(reader, fieldsOrders);
                }

                // Предварительное чтение возможных значений параметров справочника, списка.
                parametersGateway.ListValuesGateway.ReadListValues(parameters);
                ParameterInfoCache.Add(parameters);
            }

            return parameters;
        }

        /// <summary>
        /// Base query for every reader in this class: the Parameters table plus all columns
        /// reported as readable, with positions recorded in fieldsOrders.
        /// </summary>
        private static SelectQueryBuilder BuildSelectGroupParametersQuery(DatabaseGateway database, Dictionary<Enum, int> fieldsOrders)
        {
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Parameters, database);
            AddParameterFields(query, fieldsOrders);
            return query;
        }

        private static SelectQueryBuilder BuildGetGroupParameters(DatabaseGateway database, int groupId, Dictionary<System.Enum, int> fieldsOrders)
        {
            SelectQueryBuilder query = BuildSelectGroupParametersQuery(database, fieldsOrders);
            // The group id is passed through query.Escape before it is added to the filter.
            query.Where.AddTerm(Fields.Parameters.GroupID, "=", query.Escape(groupId));
            return query;
        }

        private static SelectQueryBuilder BuildSelectGroupParametersQuery(DatabaseGateway database, IEnumerable<int> groups, Dictionary<System.Enum, int> fieldsOrders)
        {
            SelectQueryBuilder query = BuildSelectGroupParametersQuery(database, fieldsOrders);
            // Filters to the requested groups and sorts by group so that each group's rows come
            // back together.
            query.Where.AddOneOfTerm(Fields.Parameters.GroupID, groups);
            query.AddOrder(Fields.Parameters.GroupID);
            return query;
        }

        private static SelectQueryBuilder BuildGetNotCachedParameterQuery(DatabaseGateway database, Guid guid, Dictionary<System.Enum, int> fieldsOrders)
        {
            SelectQueryBuilder query = BuildSelectGroupParametersQuery(database, fieldsOrders);
            query.Where.AddTerm(Fields.Parameters.Guid, "=", query.Escape(guid));
            return query;
        }

        private static SelectQueryBuilder BuildGetNotCachedParameterQuery(DatabaseGateway database, int id, Dictionary<System.Enum, int> fieldsOrders)
        {
            SelectQueryBuilder query = BuildSelectGroupParametersQuery(database, fieldsOrders);
            // The id is added to the filter as is, without query.Escape.
            query.Where.AddTerm(Fields.Parameters.PK, "=", id);
            return query;
        }

        /// <summary>
        /// Walks every value of the field enum and selects only those that TableColumnsExistCache
        /// reports as readable for this database and table.
        /// </summary>
        private static void AddParameterFields(SelectQueryBuilder query, Dictionary<System.Enum, int> fieldsOrders)
        {
            foreach (Fields.Parameters field in Common.Extensions.AdvancedEnumsExtensions.EnumHelper<Fields.Parameters>.AllValues)
            {
                if (TableColumnsExistCache.Instance.CanReadFromField(query.Database, query.TableName, field))
                {
                    query.AddField(field);
                    // Recording the order right after AddField makes FieldCount - 1 the index of
                    // the field just added; if the first enum field is skipped, the second one
                    // gets index 0.
                    AddFieldOrder(query, field, fieldsOrders);
                }
            }
        }

        private static void AddFieldOrder(SelectQueryBuilder query, Enum field, Dictionary<Enum, int> fieldsOrders)
        {
            // Dictionary.Add throws on a duplicate key, so every query needs a fresh fieldsOrders
            // dictionary, as each caller creates.
            fieldsOrders.Add(field, query.FieldCount - 1);
        }
    }
}

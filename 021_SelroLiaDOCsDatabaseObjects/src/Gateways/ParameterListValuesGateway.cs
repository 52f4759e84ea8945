/*
 * Saves, reads and deletes the list values of parameters in one table, chosen by an enum value
 * that every query builder receives. Saving skips parameters without a list. For a stored extended
 * parameter it first rewrites stored values whose list text changed. It then finds which parameter
 * each incoming key already belongs to and deletes, inserts or updates each value inside one
 * database session, renumbering orders before the commit. Reading loads rows for many parameters
 * in one query, ordered by parameter and order, and replaces each parameter's ListValues
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.DatabaseObjects.Queries.ParameterListValues;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;
using TableType = SelroLia.DOCs.Database.TableType;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public class ParameterListValuesGateway<TEnum> : Gateway, IParameterListValuesGateway
        where TEnum : System.Enum
    {
        /// <summary>
        /// Enum value naming the list values table; it goes as is to the query builders and as a
        /// string to the order normalizing query.
        /// </summary>
        private readonly TEnum _table;

        public ParameterListValuesGateway(DatabaseGateway database, ClientSessionData session, TEnum table)
            : base(database, session)
        {
            _table = table;
        }

        public ParameterListValuesGateway(Gateway gateway, TEnum table)
            : base(gateway)
        {
            _table = table;
        }

        /// <summary>
        /// A null parameter is ignored. Only entries of the collection that are
        /// UpdatedParameterListValue are saved, with no import context, so new values with an empty
        /// key get fresh keys. With reloadValues the parameter's ListValues is then replaced by
        /// what the database now holds.
        /// </summary>
        public void SaveListValues(ParameterInfo parameter, ParameterListValueCollection values, bool reloadValues)
        {
            if (parameter == null)
                return;

            SaveListValues(parameter, values.OfType<UpdatedParameterListValue>(), null);

            if (reloadValues)
            {
                ReadListValues(new[] { parameter });
            }
        }

        /// <summary>
        /// With an import context, values whose key is empty keep that key instead of receiving a
        /// new one.
        /// </summary>
        public void SaveListValues(ParameterInfo parameter, IEnumerable<UpdatedParameterListValue> values, IImportContext importContext = null)
        {
            if (parameter.ListType == ParameterValueListType.None)
                return;

            // All writes below run inside this session, and Commit is only reached at the end. If
            // any step throws, the session is disposed without being committed.
            using var session = new DatabaseSession(Database, nameof(SaveListValues));

            if(parameter.IsExtended)
            {
                var extendedParameter = parameter as ExtendedParameterInfo;
                if (extendedParameter != null)
                {
                    // A virtual aliased parameter is swapped for its master parameter, fetched by
                    // the master key's Guid, so the rows below are written under the master's id.
                    // No stored values are rewritten for it.
                    if (parameter.IsVirtual)
                    {
                        var aliased = parameter as AliasedParameterInfo;
                        if (aliased != null)
                            parameter = new ExtendedParametersGateway(Database, Session).GetParameter(aliased.MasterAttributeKey.Guid);
                    }
                    else
                    {
                        // This must run before the rows are overwritten, because it reads the old
                        // list texts from the table to compare them with the incoming ones.
                        SaveExtendedListValues(extendedParameter, values);
                    }
                }
            }

            var parameterId = parameter.Key.Id;

            // One lookup for all kept, non-empty keys gives the parameter id each key is currently
            // stored under. Keys missing from the result are not in the table yet.
            var paramListValueGuids = GetParamListValueGuids(values);

            foreach (var value in values)
            {
                if (value.Deleted)
                {
                    DeleteListValue(value.Key);
                    continue;
                }

                var createValue = false;
                var changeParameter = false;

                int currentParameterId;
                if (paramListValueGuids.TryGetValue(value.Key, out currentParameterId))
                {
                    if (parameterId != currentParameterId)
                        changeParameter = true;
                }
                else
                {
                    createValue = true;
                }

                // Example: saving parameter 9, a key stored under parameter 7 is given a new Guid
                // and inserted under 9, and its row under 7 stays. An unknown non-empty key is
                // inserted with that key. A known key under 9 is updated.
                var insertValue = value.Key == Guid.Empty || createValue || changeParameter;

                var createKey = (value.Key == Guid.Empty && importContext == null) || changeParameter;
                if (createKey)
                    value.Key = Guid.NewGuid();
                
                if (insertValue)
                    AddListValue(parameterId, value);
                else
                    UpdateListValue(value);
            }

            // Runs once after every delete, insert and update, on the rows of the parameter the
            // values were written under.
            var normalizeQuery = new NormalizeListValueOrdersQuery(_table.EnumToString(), parameterId, Database);
            normalizeQuery.ExecuteNonQuery();
            
            session.Commit();
        }

        private void SaveExtendedListValues(ExtendedParameterInfo parameter, IEnumerable<UpdatedParameterListValue> values)
        {
            // A clone is read into so the caller's parameter keeps its own ListValues. The
            // capacity allows four entries beyond the incoming count.
            var newParameter = (ExtendedParameterInfo)((ParameterInfo)parameter).Clone();
            newParameter.ListValues = new ParameterListValueCollection(values.Count() + 4);
            ReadListValues(newParameter.IntoArray<ParameterInfo>());

            var oldValues = newParameter.ListValues.ToDictionary(listValue => listValue.Key, listValue => listValue.Value);
            // ToDictionary throws if the incoming values hold the same non-empty key twice; values
            // with empty keys are new rows and are left out.
            var newValues = values.Where(listValue => listValue.Key != Guid.Empty)
                .ToDictionary(listValue => listValue.Key, listValue => listValue.Value);

            // Example: stored key K has value "A" and incoming K has "B", giving K with "A"
            // replaced by "B". Keys present on only one side are ignored. The sequence is lazy and
            // is evaluated when UpdateExtendedListValues enumerates it.
            var changedValues = oldValues.Where(sourceValue =>
                    newValues.ContainsKey(sourceValue.Key) && newValues[sourceValue.Key] != sourceValue.Value)
                .Select(sourceValue => new ChangedExtendedListValue
                {
                    Key = sourceValue.Key, 
                    SourceValue = sourceValue.Value, 
                    NewValue = newValues[sourceValue.Key]
                });
            
            UpdateExtendedListValues(parameter, changedValues);
        }

        /// <summary>
        /// Removes every row of the parameter in a single statement. It opens no session and does
        /// not renumber orders.
        /// </summary>
        public void DeleteListValues(int parameterId)
        {
            var query = DeleteQueryBuilder.Create(_table, Database);
            query.Where.AddTerm(Fields.ParameterListValues.ParameterID, "=", parameterId);
            query.ExecuteNonQuery();
        }

        /// <summary>
        /// Parameters without a list are skipped and keep their ListValues. Two parameters with the
        /// same id make ToDictionary throw.
        /// </summary>
        public void ReadListValues(IEnumerable<ParameterInfo> parameters)
        {
            var map = parameters
                .Where(p => p.ListType != ParameterValueListType.None)
                .ToDictionary(p => p.Key.Id);
            if (!map.Any())
                return;

            var query = BuildReadListValuesQuery(map);
            // The session is opened before the reader and, being declared first, is disposed after
            // it.
            using var session = new DatabaseSession(Database);
            using var reader = query.ExecuteReader();
            
            ReadListValues(reader, map);
        }

        /// <summary>
        /// The order of the five columns fixes the reader indexes used when the rows are read: 0
        /// Guid, 1 parameter id, 2 name, 3 value, 4 icon. Ordering by parameter id keeps each
        /// parameter's rows together.
        /// </summary>
        private SelectQueryBuilder BuildReadListValuesQuery(Dictionary<int, ParameterInfo> map)
        {
            return SelectQueryBuilder.Create(_table, Database)
                .AddFields(Fields.ParameterListValues.Guid, Fields.ParameterListValues.ParameterID,
                    Fields.ParameterListValues.Name, Fields.ParameterListValues.Value, Fields.ParameterListValues.Icon)
                .AddOrder(Fields.ParameterListValues.ParameterID)
                .AddOrder(Fields.ParameterListValues.Order)
                .WithOneOfTerm(
                    Fields.ParameterListValues.ParameterID,
                    map.Keys)
                ;
        }
        #region Private methods

        /// <summary>
        /// The name is cut to 255 characters, and a null name or value is stored as an empty
        /// string. A null Icon leaves the column unset. An empty icon array is turned into null on
        /// the value itself and stored as null.
        /// </summary>
        private void AddListValue(int parameterId, UpdatedParameterListValue value)
        {
            var query = InsertQueryBuilder.Create(_table, Database)
                .SetFieldValue(ExtendedParameterListValues.Guid, Escape(value.Key))
                .SetFieldValue(ExtendedParameterListValues.ParameterID, parameterId.ToString())
                .SetFieldValue(ExtendedParameterListValues.Name, Escape(value.Name ?? string.Empty, 255))
                .SetFieldValue(ExtendedParameterListValues.Value,
                    Escape(value.Value ?? string.Empty))
                ;

            if (value.Icon != null)
            {
                if (value.Icon.Length == 0)
                    value.Icon = null;
                query.SetFieldValue(ExtendedParameterListValues.Icon, Escape(value.Icon));
            }

            // With a negative Order, the builder is asked to generate the Order value, restricted
            // by a term on this parameter's rows. Otherwise the given order is written.
            if (value.Order < 0)
            {
                ((InsertQueryBuilder)query).AddGenerateKey(ExtendedParameterListValues.Order)
                    .Where.AddTerm(
                        ExtendedParameterListValues.ParameterID,
                        "=",
                        parameterId);
            }
            else
            {
                query.SetFieldValue(ExtendedParameterListValues.Order, value.Order.ToString());
            }

            query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }

        /// <summary>
        /// The row is matched by Guid alone, so its parameter id never changes here. A null Icon or
        /// a negative Order leaves that column as stored, and an empty icon array clears the icon.
        /// </summary>
        private void UpdateListValue(UpdatedParameterListValue value)
        {
            var query = UpdateQueryBuilder.Create(_table, Database)
                    .WithTerm(
                        ExtendedParameterListValues.Guid, "=",
                        Escape(value.Key))
                    .SetFieldValue(ExtendedParameterListValues.Name, Escape(value.Name ?? string.Empty, 255))
                    .SetFieldValue(ExtendedParameterListValues.Value, Escape(value.Value ?? string.Empty))
                ;
            if (value.Icon != null)
            {
                if (value.Icon.Length == 0)
                    value.Icon = null;
                query.SetFieldValue(ExtendedParameterListValues.Icon, Escape(value.Icon));
            }

            if (value.Order >= 0)
                query.SetFieldValue(ExtendedParameterListValues.Order, value.Order);

            query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }

        /// <summary>
        /// One replacement per changed value is collected for the parameter's value storage, and
        /// the whole batch runs in one call.
        /// </summary>
        private void UpdateExtendedListValues(ExtendedParameterInfo parameter, IEnumerable<ChangedExtendedListValue> changedValues)
        {
            var builder = new ExtParamReplaceValuesQueriesBuilder(Database, parameter.ValuesStorageId);
            var parameterId = parameter.Key.Id;
            foreach (var changedValue in changedValues)
            {
                builder.ReplaceParameterValue(parameterId, changedValue.SourceValue, changedValue.NewValue);
            }
            builder.BuildBatch().Execute();
        }

        /// <summary>
        /// Pairs a list value key with its old and new text, for rewriting values already stored
        /// under the old text.
        /// </summary>
        private class ChangedExtendedListValue
        {
            public Guid Key { get; set; }
            public string SourceValue { get; set; }
            public string NewValue { get; set; }
        }

        /// <summary>
        /// Deletes by Guid alone, whatever parameter the row belongs to.
        /// </summary>
        private void DeleteListValue(Guid listValueGuid)
        {
            var query = DeleteQueryBuilder.Create(_table, Database);
            query.Where.AddTerm(ExtendedParameterListValues.Guid, "=", Escape(listValueGuid));
            query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }

        private void ReadListValues(DbDataReader reader, Dictionary<int, ParameterInfo> map)
        {
            ParameterInfo currentParameter = null;

            // Every mapped parameter starts with an empty collection, so a parameter with no rows
            // ends with an empty list rather than its old one.
            foreach (var parameter in map.Values)
                parameter.ListValues = new ParameterListValueCollection();

            while (reader.Read())
            {
                var parameterId = reader.GetInt32(1);

                // Rows arrive grouped by attribute, so a new id starts a fresh list; attributes
                // with no rows are left with an empty list.
                if (currentParameter == null || currentParameter.Key.Id != parameterId)
                {
                    // The lookup cannot miss, because the query only selects ids taken from the
                    // map.
                    currentParameter = map[parameterId];
                    currentParameter.ListValues = new ParameterListValueCollection();
                }

                // The Order column is not selected, so the row order of the query is the only
                // trace of it in the list.
                var listValue = new ParameterListValue
                {
                    Key = reader.GetGuid(0),
                    Name = reader.GetString(2),
                    Value = reader.GetString(3),
                    Icon = reader.IsDBNull(4) ? null : (byte[])reader.GetValue(4),
                };
                currentParameter.ListValues.Add(listValue);
            }
        }

        /// <summary>
        /// Deleted values and empty keys are left out, because they are never matched against
        /// stored rows. With none left, no query runs and the result is empty.
        /// </summary>
        private Dictionary<Guid, int> GetParamListValueGuids(IEnumerable<UpdatedParameterListValue> values)
        {
            var paramListValueGuids = values.Where(value => !value.Deleted && value.Key != Guid.Empty).Select(value => value.Key);
            var paramListValueGuidParameterIds = new Dictionary<Guid, int>();

            if (paramListValueGuids.Any())
            {
                using var reader = SelectQueryBuilder.Create(_table, Database)
                    .AddField(ExtendedParameterListValues.Guid)
                    .AddField(ExtendedParameterListValues.ParameterID)
                    .WithOneOfTerm(ExtendedParameterListValues.Guid, paramListValueGuids).ExecuteReader();
                while (reader.Read())
                {
                    paramListValueGuidParameterIds.Add(reader.GetGuid(0), reader.GetInt32(1));
                }
            }

            return paramListValueGuidParameterIds;
        }

        /// <summary>
        /// A value written into the list values table as a literal of the gateway's database.
        /// </summary>
        private EscapedValue Escape(object value) => Database.Escape(value);

        /// <summary>
        /// A string cut to the column's maxSize characters before it is escaped.
        /// </summary>
        private EscapedValue Escape(string value, int maxSize) =>
            Database.Escape(value != null && value.Length > maxSize ? value.Substring(0, maxSize) : value);
        #endregion
    }
}

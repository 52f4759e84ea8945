/*
 * Reads, saves and deletes rows of the parameter ranges table, and links each range to the
 * parameters at its two bounds. Reads run inside a DatabaseSession and fill RangeInfo objects from
 * a reader whose columns are in a fixed order: PK, Guid, Name, Min, Max. Saves collect their
 * queries in one Batch and run them together. For a new range, the insert returns its identity,
 * and the update that links the bound parameters is registered as depending on that identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Parameters
{
    public class ParameterRangesGateway : Gateway
    {
        public ParameterRangesGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
        }

        public ParameterRangesGateway(Gateway parentGateway) : base(parentGateway)
        {
        }

        public void DeleteRangeInfo(int id)
        {
            DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ParameterRanges, Database);
            deleteQuery
                .Where.AddTerm(Fields.ParameterRanges.PK, OperationType.Equal, deleteQuery.Escape(id));

            deleteQuery.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns null when no row has this id. If the loop read more than one row, the last row
        /// would win.
        /// </summary>
        public RangeInfo ReadRangeInfo(int id)
        {
            RangeInfo result = null;

            SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.ParameterRanges, Database);
            selectQuery.AddFields(Fields.ParameterRanges.PK, Fields.ParameterRanges.Guid, Fields.ParameterRanges.Name,
                Fields.ParameterRanges.MinParameterId, Fields.ParameterRanges.MaxParameterId)
                .WithTerm(Fields.ParameterRanges.PK, OperationType.Equal, selectQuery.Escape(id));

            using (new DatabaseSession(Database))
            {
                using (var reader = selectQuery.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result = new RangeInfo
                        {
                            Key = new GuidKey(reader.GetInt32(0), reader.GetGuid(1)),
                            Name = reader.GetString(2),
                            MinParameterId = reader.GetInt32(3),
                            MaxParameterId = reader.GetInt32(4)
                        };
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// RangeId 0 marks a parameter without a range, so those parameters are skipped. Grouping
        /// by id lets one query serve parameters that share a range. For example, A(5), B(5) and
        /// C(0) give the map {5: [A, B]}, which leads to one query for key 5.
        /// </summary>
        public void ReadRangesInfo(IEnumerable<ParameterInfo> parameters)
        {
            var map = new Dictionary<int, List<ParameterInfo>>();
            foreach (var parameter in parameters.Where(p => p.RangeId != 0))
            {
                if (!map.TryGetValue(parameter.RangeId, out var list))
                {
                    map.Add(parameter.RangeId, list = new List<ParameterInfo>());
                }
                list.Add(parameter);
            }

            // Returning early means no query is built with an empty key list.
            if (map.Count == 0)
            {
                return;
            }

            var selectQuery = BuildReadRangeInfoQuery(map);
            using (new DatabaseSession(Database))
            {
                using (var reader = selectQuery.ExecuteReader())
                {
                    ReadRangeInfo(reader, map);
                }
            }
        }

        /// <summary>
        /// Key.Id 0 means the range has not been stored yet, so it is inserted; any other id
        /// updates the existing row. The value returned is rangeInfo.Key.Id as it stands after the
        /// batch runs.
        /// </summary>
        public int SaveRangeInfo(RangeInfo rangeInfo)
        {
            var batch = new Batch(Database);
            BatchQuery batchQuery = null;
            if (rangeInfo.Key.Id == 0)
            {
                // The Guid is generated here because the insert writes it into the Guid column.
                rangeInfo.Key.Guid = Guid.NewGuid();
                var insertQuery = AddRangeInfo(rangeInfo, batch, batchQuery);
                batchQuery = batch.AddQuery(insertQuery);
                // The batch query is given the same key object whose Id this method returns.
                batchQuery.Key = rangeInfo.Key;
            }
            else
            {
                DetachRangeFromParameters(rangeInfo, batch);
                UpdateRangeInfo(rangeInfo, batch);
            }
            // batchQuery is null for updates, so the attach is added as a plain query. For inserts
            // it is tied to the new identity.
            AttachRangeToParameters(rangeInfo, batch, batchQuery);
            batch.Execute();

            return rangeInfo.Key.Id;
        }

        private InsertQueryBuilder AddRangeInfo(RangeInfo rangeInfo, Batch batch, BatchQuery batchQuery)
        {
            InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.ParameterRanges, Database);
            // With ReturnIdentity set, the insert yields the generated PK, which the dependent
            // parameter update needs.
            insertQuery.ReturnIdentity = true;

            insertQuery.SetFieldValue(Fields.ParameterRanges.Guid, insertQuery.Escape(rangeInfo.Key.Guid));
            // A null Name is stored as an empty string.
            insertQuery.SetFieldValue(Fields.ParameterRanges.Name, insertQuery.Escape(rangeInfo.Name ?? String.Empty));
            insertQuery.SetFieldValue(Fields.ParameterRanges.MinParameterId, insertQuery.Escape(rangeInfo.MinParameterId));
            insertQuery.SetFieldValue(Fields.ParameterRanges.MaxParameterId, insertQuery.Escape(rangeInfo.MaxParameterId));

            return insertQuery;
        }

        private void UpdateRangeInfo(RangeInfo rangeInfo, Batch batch)
        {
            UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(SystemTables.ParameterRanges, Database);
            updateQuery.WithTerm(Fields.ParameterRanges.PK, OperationType.Equal, updateQuery.Escape(rangeInfo.Key.Id));

            updateQuery.SetFieldValue(Fields.ParameterRanges.Name, updateQuery.Escape(rangeInfo.Name ?? String.Empty, 255));
            updateQuery.SetFieldValue(Fields.ParameterRanges.MinParameterId, updateQuery.Escape(rangeInfo.MinParameterId));
            updateQuery.SetFieldValue(Fields.ParameterRanges.MaxParameterId, updateQuery.Escape(rangeInfo.MaxParameterId));

            batch.AddQuery(updateQuery);
        }

        /// <summary>
        /// Every parameter that currently points at this range id gets RangeID 0.
        /// </summary>
        private void DetachRangeFromParameters(RangeInfo rangeInfo, Batch batch)
        {
            var detachQuery = UpdateQueryBuilder.Create(SystemTables.Parameters, Database)
                .SetFieldValue(Fields.Parameters.RangeID, 0)
                .WithTerm(Fields.Parameters.RangeID, OperationType.Equal, rangeInfo.Key.Id);

            batch.AddQuery(detachQuery);
        }

        /// <summary>
        /// Only the two bound parameters (by PK) get this range, not the ids between them. For a
        /// new range, Key.Id is still 0 when this runs.
        /// </summary>
        private void AttachRangeToParameters(RangeInfo rangeInfo, Batch batch, BatchQuery batchQuery)
        {
            var updateQuery = UpdateQueryBuilder.Create(SystemTables.Parameters, Database)
                .SetFieldValue(Fields.Parameters.RangeID, rangeInfo.Key.Id)
                .WithOneOfTerm(Fields.Parameters.PK, new[] { rangeInfo.MinParameterId, rangeInfo.MaxParameterId });

            if (batchQuery != null)
            {
                // The update is attached to the insert so that RangeID is filled from the inserted
                // row's identity.
                batchQuery.AddIdentityDependentQuery(updateQuery, Fields.Parameters.RangeID);
            }
            else
            {
                batch.AddQuery(updateQuery);
            }
        }

        private SelectQueryBuilder BuildReadRangeInfoQuery(Dictionary<int, List<ParameterInfo>> map)
        {
            return SelectQueryBuilder.Create(SystemTables.ParameterRanges, Database)
                .AddFields(Fields.ParameterRanges.PK, Fields.ParameterRanges.Guid, Fields.ParameterRanges.Name,
                    Fields.ParameterRanges.MinParameterId, Fields.ParameterRanges.MaxParameterId)
                .WithOneOfTerm(Fields.ParameterRanges.PK, map.Keys);
        }

        /// <summary>
        /// The map[id] lookup relies on the query having been filtered to map.Keys. Each parameter
        /// gets its own RangeInfo instance, even when several parameters share a row.
        /// </summary>
        private static void ReadRangeInfo(System.Data.Common.DbDataReader reader, Dictionary<int, List<ParameterInfo>> map)
        {
            while (reader.Read())
            {
                var id = reader.GetInt32(0);
                foreach (var parameter in map[id])
                {
                    var rangeInfo = new RangeInfo
                    {
                        Key = new GuidKey(reader.GetInt32(0), reader.GetGuid(1)),
                        Name = reader.GetString(2),
                        MinParameterId = reader.GetInt32(3),
                        MaxParameterId = reader.GetInt32(4)
                    };

                    parameter.RangeInfo = rangeInfo;
                }
            }
        }
    }
}

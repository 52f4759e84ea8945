/*
 * Builds the SQL query that exports log events. The outer select reads from a CTE named through
 * the database naming rules. It left-joins Users to turn each row's stored user id into the user's
 * Guid, and sorts the result by event time. When the settings include the data-log source, each
 * per-table select from the other part of this class becomes a member of that CTE's union. The CTE
 * and the outer select must be built first, and the union members added afterwards.
 */
namespace SelroLia.DOCs.DatabaseObjects.LogSync.Builders
{
    using System;
    using System.Linq;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Data.Logging;

    internal static partial class SelectLogEventsQueryBuilder
    {
        /// <summary>
        /// Column aliases shared by the outer select, the CTE column list and every per-table
        /// select, so the union members line up with the CTE by name.
        /// </summary>
        public const string AliasReferenceGuid = "ReferenceGuid";

        public const string AliasReferenceName = "ReferenceName";

        public const string AliasEventTime = "EventTime";

        public const string AliasEventGuid = "EventGuid";

        public const string AliasUserId = "UserId";

        public const string AliasUserGuid = "UserGuid";

        public const string AliasHostId = "HostId";

        public const string AliasEventType = "EventType";

        public const string AliasObjectGuid = "ObjectGuid";

        public const string AliasDescription = "Description";


        /// <summary>
        /// If the sources do not include the data log, the query is returned with no members added
        /// to the CTE union.
        /// </summary>
        public static Query CreateSelectEventsQuery(ExportLogEventsSettings exportLogSettings, DatabaseGateway databaseGateway)
        {
            var query = CreateRoorQuery(databaseGateway);

            if (exportLogSettings.Sources.Contains(LogEventSource.DataLog))
            {
                foreach (var query2 in CreateSelectDataLogQueries(exportLogSettings, databaseGateway))
                {
                    query.RecursiveQuery.RecursiveUnion.AddSelectQuery(query2, true);
                }
            }

            return query;
        }

        /// <summary>
        /// Declares the CTE's columns and the outer select over them, ordered by EventTime, with
        /// the union left empty for the caller to fill.
        /// </summary>
        private static SelectQueryBuilder CreateRoorQuery(DatabaseGateway databaseGateway)
        {
            // The same name is used as the outer select's table, as the CTE name, and as the
            // qualifier in the join and the ordering, so every reference points at the CTE.
            var cteTableName = databaseGateway.Naming.GetTableName("LogEventsRoot", true);

            var result = SelectQueryBuilder.Create(databaseGateway);
            var dataLogTable = result.Table(cteTableName, true);
            result.TableName = dataLogTable;

            result.AddField(AliasReferenceGuid);
            result.AddField(AliasReferenceName);
            result.AddField(AliasEventTime);
            result.AddField(AliasEventGuid);
            // The user Guid comes from the joined Users row, not from the CTE, so the outer select
            // exposes a Guid where the CTE holds an id.
            result.AddField<Fields.Users>("usersAlias", Fields.Users.s_Guid, AliasUserGuid);
            result.AddField(AliasHostId);
            result.AddField(AliasEventType);
            result.AddField(AliasObjectGuid);
            result.AddField(dataLogTable, AliasDescription);

            // A left outer join keeps events whose user id matches no Users row; for those rows
            // the UserGuid column is null.
            result.AddJoin("Users", "usersAlias", JoinType.LeftOuter)
                .On
                .AddTerm("usersAlias", SystemFields.Id, "=",
                    dataLogTable, Fields.DataLog.UserId);

            result.RecursiveQuery = new CTEQueryBuilder(cteTableName, result);
            result.RecursiveQuery.AddField(AliasReferenceGuid);
            result.RecursiveQuery.AddField(AliasReferenceName);
            result.RecursiveQuery.AddField(AliasEventTime);
            result.RecursiveQuery.AddField(AliasEventGuid);
            result.RecursiveQuery.AddField(AliasUserId);
            result.RecursiveQuery.AddField(AliasHostId);
            result.RecursiveQuery.AddField(AliasEventType);
            result.RecursiveQuery.AddField(AliasObjectGuid);
            result.RecursiveQuery.AddField(AliasDescription);

            // Rows from all union members come out together, sorted only by event time.
            result.AddOrder(cteTableName, AliasEventTime);

            return result;
        }
    }
}

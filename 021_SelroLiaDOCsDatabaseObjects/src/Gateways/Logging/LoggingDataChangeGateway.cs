/*
 * Reads the data-change log of reference parameter groups. It lists the groups that have a log
 * table, returns a group's logged events with optional filters, fetches event descriptions by id,
 * and gathers the date range, users and hosts used to build filters. Methods that take a
 * referenceId first look up the group's log table name through ParameterGroupsGateway. They then
 * build a SelectQueryBuilder against that table and map the reader rows into result objects. The
 * ldt, up and h aliases are shared between the event query and its filter step, so filter terms
 * can name the joined Users and Hosts tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Comparers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    public class LoggingDataChangeGateway : Gateway
    {
        /// <summary>
        /// These table aliases are shared by all queries in this class. The filter terms added in
        /// AddFilterToDataChangeEventsList use upAlias and hostAlias, so they only resolve when the
        /// query has the matching Users and Hosts joins.
        /// </summary>
        private const string pgAlias = "pg";
        private const string ldtAlias = "ldt";
        private const string upAlias = "up";
        private const string hostAlias = "h";

        public LoggingDataChangeGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
        }

        /// <summary>
        /// Builds on an existing gateway's base state. This class creates ParameterGroupsGateway
        /// the same way, passing this instance, for its group lookups.
        /// </summary>
        public LoggingDataChangeGateway(Gateway gateway) : base(gateway)
        {
        }

        #region reference selection

        /// <summary>
        /// Returns one entry per row of the references query, ordered by name;
        /// ReadReferencesFromQuery describes which rows are skipped.
        /// </summary>
        public LoggedReference[] GetLoggedReferences()
        {
            SelectQueryBuilder selectLoggedReferences = GetLoggedReferencesQuery();
            return ReadReferencesFromQuery(selectLoggedReferences);
        }

        #endregion

        #region events selection

        /// <summary>
        /// filter may be null, in which case the settings of a default LoggedEventFilter apply.
        /// Results come newest first.
        /// </summary>
        public LoggedEventBase[] GetDataChangeEvents(int referenceId, LoggedEventFilter filter)
        {
            SelectQueryBuilder selectEvents = GetDataChangeQuery(referenceId, filter);
            return ReadEventFromQuery(selectEvents);
        }

        #endregion

        #region details selection

        /// <summary>
        /// Returns one id/description pair per logged event found among the given ids, in the order
        /// the database returns them. Ids with no row in the log table produce no entry.
        /// </summary>
        public LoggedEventDetailsDataChange[] GetDataChangeEventDetails(int referenceId, ICollection<long> events)
        {
            List<LoggedEventDetailsDataChange> eventDetails = new List<LoggedEventDetailsDataChange>(capacity: events.Count);

            // One builder is reused for every portion of ids, and only its Where part changes
            // between queries.
            SelectQueryBuilder selectDetails = CreateGetDetailsQuery(referenceId);
            int maxInListItemsCount = Database.MaxInListItemsCount;
            // Each portion produced by SplitBy with Database.MaxInListItemsCount becomes one
            // separate query.
            foreach (List<long> portion in events.ToList().SplitBy(pageSize: maxInListItemsCount))
            {
                // Clearing first removes the previous portion's id term; without it the new query
                // would carry both portions' terms at once.
                selectDetails.Where.Clear();
                selectDetails.Where.AddOneOfTerm(ldtAlias, Fields.LogData.PK, portion);
                using (var reader = selectDetails.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Ordinals 0 and 1 follow the field order set in CreateGetDetailsQuery:
                        // PK, then Description.
                        LoggedEventDetailsDataChange eventDetail = new LoggedEventDetailsDataChange
                        {
                            EventId = reader.GetInt64(0),
                            Description = reader.GetString(1),
                        };
                        eventDetails.Add(eventDetail);
                    }
                }
            }

            return eventDetails.ToArray();
        }

        #endregion

        #region filter data selection

        /// <summary>
        /// Runs three separate queries against the group's log table, each filling its own part of
        /// the result: the date range, the distinct users and the distinct hosts.
        /// </summary>
        public LoggedEventFilterParameters GetLoggedEventFilterParameters(int referenceId)
        {
            var filterParameters = new LoggedEventFilterParameters();
            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            string logDataTableName = parameterGroupsGateway.GetParameterGroup(referenceId, false, false).LogDataTableName;

            GetFilterDates(logDataTableName, filterParameters);
            GetFilterUsers(logDataTableName, filterParameters);
            GetFilterHosts(logDataTableName, filterParameters);

            return filterParameters;
        }

        #endregion

        #region Queries

        private SelectQueryBuilder GetLoggedReferencesQuery()
        {
            // Qualifies the LogDataTableName column with the pg alias. It is passed to
            // Database.GetFunction with Functions.GetTableRowsCount to build the expression for
            // the logDataRecordsCount column.
            string logTable = Database.GetFieldName(pgAlias, Fields.ParameterGroups.LogDataTableName.EnumToString());
            string selectCount = Database.GetFunction(Functions.GetTableRowsCount, logTable);
            // The field order fixes the ordinals read in ReadReferencesFromQuery (0 PK, 1 Guid, 2
            // Caption, 3 LogData, 4 count), so any change here must be matched there.
            return SelectQueryBuilder.Create(SystemTables.ParameterGroups, pgAlias, Database)
                .AddField(pgAlias, Fields.ParameterGroups.PK)
                .AddField(pgAlias, Fields.ParameterGroups.Guid)
                .AddField(pgAlias, Fields.ParameterGroups.Caption)
                .AddField(pgAlias, Fields.ParameterGroups.LogData)
                .AddField(string.Empty, selectCount, "logDataRecordsCount")
                .WhenIsNotNull(pgAlias, Fields.ParameterGroups.LogDataTableName);
        }

        private SelectQueryBuilder GetDataChangeQuery(int referenceId, LoggedEventFilter filter)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
            string logDataTableName = parameterGroupsGateway.GetParameterGroup(referenceId, false, false).LogDataTableName;
            SelectQueryBuilder selectEvents = SelectQueryBuilder.Create(logDataTableName, ldtAlias, Database);
            // These are inner joins, so an event whose UserId or HostId matches no Users or Hosts
            // row is left out of the result.
            selectEvents.AddJoin("Users", upAlias, JoinType.Inner, false).On
                .AddTerm(upAlias, SystemFields.PK, "=", ldtAlias, Fields.LogData.UserId);
            selectEvents.AddJoin(SystemTables.Hosts, hostAlias, JoinType.Inner, false).On
                .AddTerm(hostAlias, Fields.Hosts.HostID, "=", ldtAlias, Fields.LogData.HostId);
            // ReadEventFromQuery finds these columns by name with GetOrdinal, so the selected
            // names must stay PK, EventTime, FullName, HostName, Name and Action.
            selectEvents.AddField(ldtAlias, Fields.LogData.PK)
                .AddField(ldtAlias, Fields.LogData.EventTime)
                .AddField(upAlias, Fields.Users.FullName)
                .AddField(hostAlias, Fields.Hosts.HostName)
                .AddField(ldtAlias, Fields.LogData.Name)
                .AddField(ldtAlias, Fields.LogData.Action);
            AddFilterToDataChangeEventsList(selectEvents, filter);
            // Because rows are sorted newest first, a Top set by AddFilterToDataChangeEventsList
            // keeps the most recent events.
            selectEvents.AddOrder(ldtAlias, Fields.LogData.EventTime, SortOrder.Descending);
            return selectEvents;
        }

        /// <summary>
        /// Builds only the select list; GetDataChangeEventDetails adds the Where term for each
        /// portion of ids.
        /// </summary>
        private SelectQueryBuilder CreateGetDetailsQuery(int referenceId)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
            string logDataTableName = parameterGroupsGateway.GetParameterGroup(referenceId, false, false).LogDataTableName;
            SelectQueryBuilder selectDetails = SelectQueryBuilder.Create(logDataTableName, ldtAlias, Database);
            selectDetails.AddField(ldtAlias, Fields.LogData.PK)
                .AddField(ldtAlias, Fields.LogData.Description);
            return selectDetails;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Reads the earliest and latest EventTime in the log table. An aggregate over an empty
        /// table still returns one row holding NULLs, so the DBNull checks leave DateMin and
        /// DateMax unchanged in that case.
        /// </summary>
        private void GetFilterDates(string logDataTableName, LoggedEventFilterParameters filterParameters)
        {
            SelectQueryBuilder getDates = SelectQueryBuilder.Create(logDataTableName, ldtAlias, Database)
                .AddField(SysFunc.Min(Field(ldtAlias, Fields.LogData.EventTime.EnumToString())))
                .AddField(SysFunc.Max(Field(ldtAlias, Fields.LogData.EventTime.EnumToString())));
            using (var reader = getDates.ExecuteReader())
            {
                if (!reader.Read())
                {
                    return;
                }

                if (reader[0] != DBNull.Value)
                {
                    filterParameters.DateMin = reader.GetDateTimeWithTz(ordinal: 0, serverType: DatabaseServer);
                }

                if (reader[1] != DBNull.Value)
                {
                    filterParameters.DateMax = reader.GetDateTimeWithTz(ordinal: 1, serverType: DatabaseServer);
                }
            }
        }

        /// <summary>
        /// Collects each distinct FullName of the users referenced by the log. The inner join drops
        /// log rows whose UserId matches no user.
        /// </summary>
        private void GetFilterUsers(string logDataTableName, LoggedEventFilterParameters filterParameters)
        {
            SelectQueryBuilder getUsers = SelectQueryBuilder.Create(logDataTableName, ldtAlias, Database)
                .AddField(upAlias, Fields.Users.FullName);
            getUsers.AddJoin("Users", upAlias, JoinType.Inner, isTemporary: false).On
                .AddTerm(upAlias, SystemFields.PK, "=", ldtAlias, Fields.LogData.UserId);
            getUsers.Distinct = true;
            var users = new List<string>();
            using (var reader = getUsers.ExecuteReader())
            {
                while (reader.Read())
                {
                    users.Add(reader.GetString(0));
                }
            }

            filterParameters.Users = users.ToArray();
        }

        /// <summary>
        /// Works like GetFilterUsers, but collects distinct host names through the Hosts join.
        /// </summary>
        private void GetFilterHosts(string logDataTableName, LoggedEventFilterParameters filterParameters)
        {
            SelectQueryBuilder getHosts = SelectQueryBuilder.Create(logDataTableName, ldtAlias, Database)
                .AddField(hostAlias, Fields.Hosts.HostName);
            getHosts.AddJoin(SystemTables.Hosts, hostAlias, JoinType.Inner, isTemporary: false).On
                .AddTerm(hostAlias, Fields.Hosts.HostID, "=", ldtAlias, Fields.LogData.HostId);
            getHosts.Distinct = true;
            var hosts = new List<string>();
            using (var reader = getHosts.ExecuteReader())
            {
                while (reader.Read())
                {
                    hosts.Add(reader.GetString(0));
                }
            }

            filterParameters.Hosts = hosts.ToArray();
        }

        /// <summary>
        /// Adds a Where term for each filter criterion that is set. Only when no criterion is set
        /// does it cap the number of rows.
        /// </summary>
        private void AddFilterToDataChangeEventsList(SelectQueryBuilder selectEvents, LoggedEventFilter filter)
        {
            // A null filter is replaced by a default-constructed one, so whatever
            // ReadNumberOfRecords default that type has still applies.
            if (filter == null)
            {
                filter = new LoggedEventFilter();
            }

            bool someFilterIsUsed = false;

            if (filter.DateTimeFrom != null)
            {
                selectEvents.Where.AddTerm(ldtAlias, Fields.LogData.EventTime, ">=", selectEvents.Escape(filter.DateTimeFrom.Value));
                someFilterIsUsed = true;
            }

            if (filter.DateTimeTo != null)
            {
                selectEvents.Where.AddTerm(ldtAlias, Fields.LogData.EventTime, "<=", selectEvents.Escape(filter.DateTimeTo.Value));
                someFilterIsUsed = true;
            }

            // Null, empty or whitespace-only strings count as unset and add no term.
            if (!string.IsNullOrWhiteSpace(filter.HostName))
            {
                selectEvents.Where.AddTerm(hostAlias, Fields.Hosts.HostName, "=", selectEvents.Escape(filter.HostName));
                someFilterIsUsed = true;
            }

            if (!string.IsNullOrWhiteSpace(filter.UserName))
            {
                selectEvents.Where.AddTerm(upAlias, Fields.Users.FullName, "=", selectEvents.Escape(filter.UserName));
                someFilterIsUsed = true;
            }

            if (!string.IsNullOrWhiteSpace(filter.ObjectName))
            {
                selectEvents.Where.AddTerm(ldtAlias, Fields.LogData.Name, "=", selectEvents.Escape(filter.ObjectName));
                someFilterIsUsed = true;
            }

            // Null or empty EventTypes are skipped. Otherwise each type is mapped to its action
            // name through LogActionNames, and all of them go into one one-of term on Action.
            if (filter.EventTypes?.Any() ?? false)
            {
                List<string> actions = filter.EventTypes.Select(LogActionNames.FromLoggedEventType).ToList();
                selectEvents.Where.AddOneOfTerm(ldtAlias, Fields.LogData.Action, actions);

                someFilterIsUsed = true;
            }

            // For example, ReadNumberOfRecords = 50 on its own returns the 50 newest events.
            // Adding a UserName as well returns every matching event with no cap.
            if (!someFilterIsUsed && (filter.ReadNumberOfRecords > 0))
            {
                selectEvents.Top = filter.ReadNumberOfRecords;
            }
        }

        /// <summary>
        /// The capacity of 1000 is only an initial allocation; the list grows past it as needed.
        /// </summary>
        private LoggedReference[] ReadReferencesFromQuery(SelectQueryBuilder selectLoggedReferences)
        {
            List<LoggedReference> loggedReferences = new List<LoggedReference>(capacity: 1000);

            using (var reader = selectLoggedReferences.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column 4 is the count built in GetLoggedReferencesQuery; rows where it is
                    // negative are skipped.
                    int logDataRecordsCount = reader.GetInt32(4);
                    if (logDataRecordsCount >= 0)
                    {
                        // Convert.ToBoolean on the LogData integer gives true for any non-zero
                        // value.
                        LoggedReference reference = new LoggedReference
                        {
                            Key = new GuidKey(reader.GetInt32(0), reader.GetGuid(1)),
                            Name = reader.GetString(2),
                            DataLogEnabled = Convert.ToBoolean(reader.GetInt32(3)),
                            DataLogRecordsCount = logDataRecordsCount,
                        };
                        loggedReferences.Add(reference);
                    }
                }
            }
            // Sorting happens in memory with NaturalStringComparer, after all rows have been read.
            return loggedReferences.OrderBy(reference => reference.Name, new NaturalStringComparer()).ToArray();
        }

        private LoggedEventBase[] ReadEventFromQuery(SelectQueryBuilder selectEvents)
        {
            // Preallocates to Top when a cap was set, otherwise to 1000; this only sizes the list.
            List<LoggedEventBase> loggedEvents = selectEvents.Top > 0
                ? new List<LoggedEventBase>(capacity: selectEvents.Top)
                : new List<LoggedEventBase>(capacity: 1000);

            using (var reader = selectEvents.ExecuteReader())
            {
                // Ordinals are looked up once, before the loop. GetOrdinal throws
                // IndexOutOfRangeException if a name is missing from the select list.
                int pkOrdinal = reader.GetOrdinal("PK");
                int eventTimeOrdinal = reader.GetOrdinal("EventTime");
                int fullNameOrdinal = reader.GetOrdinal("FullName");
                int hostNameOrdinal = reader.GetOrdinal("HostName");
                int nameOrdinal = reader.GetOrdinal("Name");
                int actionOrdinal = reader.GetOrdinal("Action");

                while (reader.Read())
                {
                    LoggedEventBase item = new LoggedEventBase
                    {
                        EventId = reader.GetInt64(pkOrdinal),
                        EventTime = reader.GetDateTimeWithTz(eventTimeOrdinal, DatabaseServer),
                        User = reader.GetString(fullNameOrdinal),
                        Host = reader.GetString(hostNameOrdinal),
                        ObjectName = reader.GetString(nameOrdinal),
                        EventType = LogActionNames.ToLoggedEventType(reader.GetString(actionOrdinal)),
                    };
                    loggedEvents.Add(item);
                }
            }

            return loggedEvents.ToArray();
        }

        #endregion
    }
}

/*
 * Loads macro run log records into an in-memory table named "Logs" and supplies the macro names
 * offered as filter choices. The three-argument constructor stores the load settings and adds the
 * table's columns. BuildSelectQuery produces a query over the macro run log that joins users and
 * hosts, applies the optional filter and sorts the rows. ReadRow then copies each result row into
 * the table by column ordinal, so the field order in BuildSelectQuery and the ordinals in ReadRow
 * must stay in step. Writing an event goes to a separate logger, and the filter choices come from
 * a distinct-name query.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.MacroRunLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    public sealed class MacroRunLogGateway : DynamicDataTableReader
    {
        /// <summary>
        /// Table aliases shared by the joins, the selected fields and the filter operand map, so
        /// all three refer to the same names.
        /// </summary>
        private const string _macroRunLogAlias = "mlog";
        private const string _upAlias = "up";
        private const string _hostAlias = "ha";
        /// <summary>
        /// Value that the HostId filter operand uses when the host join finds no row, so a filter
        /// on -1 matches log records whose host is missing.
        /// </summary>
        private const string _unknownHostId = "-1";

        /// <summary>
        /// One shared static list of field filters, handed to every CommonFilterQuery this class
        /// builds.
        /// </summary>
        private static readonly List<IReaderFieldFilter> _filters = new( 2 )
        {
            CommonDataLogFilter.Instance,
            MacroRunLogFilter.Instance
        };

        private readonly LogLoadSettings _settings;

        // Колонки схемы
        private readonly Int64DynamicDataColumn _eventIdColumn;
        private readonly Int32DynamicDataColumn _eventTypeColumn;
        private readonly DateTimeDynamicDataColumn _eventTimeColumn;
        private readonly StringDynamicDataColumn _userColumn;
        private readonly Int32DynamicDataColumn _userIdColumn;
        private readonly StringDynamicDataColumn _hostColumn;
        private readonly Int32DynamicDataColumn _macroIdColumn;
        private readonly Int32DynamicDataColumn _macroVersionColumn;
        private readonly Int64DynamicDataColumn _durationColumn;

        private readonly StringDynamicDataColumn _methodNameColumn;
        private readonly StringDynamicDataColumn _errorTextColumn;

        private readonly StringDynamicDataColumn _macroNameColumn;
        private readonly DateTimeDynamicDataColumn _startTimeColumn;
        private readonly DateTimeDynamicDataColumn _endTimeColumn;

        public MacroRunLogGateway( LogLoadSettings settings, DatabaseGateway database, ClientSessionData session ) :
            this( database, session )
        {
            _settings = settings ?? throw new ArgumentNullException( nameof( settings ) );

            // Columns are added in this order and named to match the keys used by
            // FillFilterOperandFields, such as "PK", "EventType" and "MacroName".
            _eventIdColumn = DataTable.AddInt64Column( "PK" );
            _eventTypeColumn = DataTable.AddInt32Column( "EventType" );
            _eventTimeColumn = DataTable.AddDateTimeColumn( "EventTime" );
            _userColumn = DataTable.AddStringColumn( "User" );
            _userIdColumn = DataTable.AddInt32Column( "UserId" );
            _hostColumn = DataTable.AddStringColumn( "Host" );
            _macroIdColumn = DataTable.AddInt32Column( "MacroId" );
            _macroVersionColumn = DataTable.AddInt32Column( "MacroVersion" );
            _durationColumn = DataTable.AddInt64Column( "Duration" );
            _methodNameColumn = DataTable.AddStringColumn( "MacroMethod" );
            _errorTextColumn = DataTable.AddStringColumn( "ErrorText" );
            _macroNameColumn = DataTable.AddStringColumn( "MacroName" );
            _startTimeColumn = DataTable.AddDateTimeColumn( "StartTime" );
            _endTimeColumn = DataTable.AddDateTimeColumn( "EndTime" );
        }

        public MacroRunLogGateway( DatabaseGateway database, ClientSessionData session )
            : base( new DynamicDataTable( "Logs", 13 ), database, session )
        {
        }

        protected override SelectQueryBuilder BuildSelectQuery()
        {
            var query = SelectQueryBuilder.Create( SystemTables.MacroRunLog, _macroRunLogAlias, Database );

            // The users table name is looked up each time the query is built, through the Users
            // parameter group, instead of being a fixed table.
            string tableName = new ParameterGroupsGateway( Database, Session )
                               .GetParameterGroup( SystemParameterGroups.Users, true ).TableName;

            // Left outer joins keep every log row even when its user or host row is absent; the
            // missing names then arrive as nulls, which ReadRow turns into empty strings or zero.
            query.AddJoin( tableName, _upAlias, JoinType.LeftOuter, false )
                 .JoinWithNoLock()
                 .On.AddTerm( _upAlias, SystemFields.s_ID, OperationType.Equal, _macroRunLogAlias, Fields.MacroRunLog.UserId );

            query.AddJoin( SystemTables.Hosts, _hostAlias, JoinType.LeftOuter, false )
                 .On.AddTerm( _hostAlias, Fields.Hosts.HostID, OperationType.Equal, _macroRunLogAlias, Fields.MacroRunLog.HostId );

            // The order of these fields sets the reader ordinals 0 to 11 that ReadRow uses. For
            // example, user full name is 3, host name is 4 and user object id is 5. Inserting a
            // field here shifts every later ordinal.
            query.AddField( _macroRunLogAlias, Fields.MacroRunLog.PK )
                 .AddField( _macroRunLogAlias, Fields.MacroRunLog.EventType )
                 .AddField( _macroRunLogAlias, Fields.MacroRunLog.EventTime )
                 .AddField( _upAlias, Fields.Users.FullName )
                 .AddField( _hostAlias, Fields.Hosts.HostName )
                 .AddField( _upAlias, Fields.Users.s_ObjectID )
                 .AddField( _macroRunLogAlias, Fields.MacroRunLog.MacroName )
                 .AddField( _macroRunLogAlias, Fields.MacroRunLog.StartTime )
                 .AddField( _macroRunLogAlias, Fields.MacroRunLog.EndTime )
                 .AddField( _macroRunLogAlias, Fields.MacroRunLog.MacroMethod )
                 .AddField( _macroRunLogAlias, Fields.MacroRunLog.ErrorText )
                 .AddField( _macroRunLogAlias, Fields.MacroRunLog.Duration );

            // A filter is applied only when the settings carry one. Its terms are translated
            // through the operand map into conditions on the query's WHERE clause.
            if( _settings.Filter is not null )
            {
                var filterQuery = new CommonFilterQuery( _filters, FillFilterOperandFields() );

                filterQuery.AddFilterQuery( query, _settings.Filter.Terms, query.Where );
            }

            // Newest events come first.
            query.AddOrder( _macroRunLogAlias, Fields.MacroRunLog.EventTime, SortOrder.Descending );

            return query;
        }

        protected override bool ReadRow( DbDataReader reader, DynamicDataTable objects )
        {
            // AddRow returns the index of the new row, which every SetValue call below writes
            // into.
            int index = DataTable.AddRow();

            _eventIdColumn.SetValue( ref index, reader.GetInt64( 0 ) );
            _eventTypeColumn.SetValue( ref index, reader.GetInt32( 1 ) );
            // Event, start and end times are all read through the same helper with the database
            // server, so they share one time-zone handling.
            _eventTimeColumn.SetValue( ref index, reader.GetDateTimeWithTz( 2, DatabaseServer ) );
            _userColumn.SetValue( ref index, reader.GetNullableStringAsEmpty( 3 ) );
            _hostColumn.SetValue( ref index, reader.GetNullableStringAsEmpty( 4 ) );
            _userIdColumn.SetValue( ref index, reader.GetInt32NullableAsZero( 5 ) );
            _macroNameColumn.SetValue( ref index, reader.GetNullableStringAsEmpty( 6 ) );
            _startTimeColumn.SetValue( ref index, reader.GetDateTimeWithTz( 7, DatabaseServer ) );
            _endTimeColumn.SetValue( ref index, reader.GetDateTimeWithTz( 8, DatabaseServer ) );

            // A null method name or error text is stored as an empty string, and a null duration
            // is stored as 0. The table therefore never holds nulls for these columns.
            if( !reader.IsDBNull( 9 ) )
                _methodNameColumn.SetValue( ref index, reader.GetString( 9 ) );
            else
                _methodNameColumn.SetValue( ref index, string.Empty );
            if( !reader.IsDBNull( 10 ) )
                _errorTextColumn.SetValue( ref index, reader.GetString( 10 ) );
            else
                _errorTextColumn.SetValue( ref index, string.Empty );
            if( !reader.IsDBNull( 11 ) )
                _durationColumn.SetValue( ref index, reader.GetInt64( 11 ) );
            else
                _durationColumn.SetValue( ref index, 0 );

            // Every row is accepted, so reading continues until the reader is exhausted.
            return true;
        }

        public void LogEvent( MacroRunLogEventObject eventObject )
        {
            // Each call creates a new MacroRunLogger. This gateway's database and session are not
            // passed to it.
            new MacroRunLogger().LogEvent( eventObject );
        }

        public MacroRunLogFilterParameters GetLoggedEventFilterParameters()
        {
            MacroRunLogFilterParameters filterParameters = new MacroRunLogFilterParameters();

            // Only the macro names are filled in the returned parameters.
            GetFilterMacros( filterParameters );

            return filterParameters;
        }

        private void GetFilterMacros( MacroRunLogFilterParameters filterParameters )
        {
            SelectQueryBuilder sqb = SelectQueryBuilder.Create( SystemTables.MacroRunLog, Database );
            sqb.AddField( Fields.MacroRunLog.MacroName );
            // IsNull(MacroId, 0) <> 0 drops rows whose MacroId is null or zero, and Distinct
            // collapses repeated names. For example, rows (A, 5), (A, 7) and (B, null) yield just
            // ["A"].
            sqb.WithTerm( Database.SystemFunctions.IsNull( Database.Naming.GetFieldName( "MacroId" ), "0" ), "<>", "0" );
            sqb.Distinct = true;
            var names = sqb.ExecuteList<string>();
            filterParameters.MacroNames = names.ToArray();
        }

        /// <summary>
        /// Maps filter term names to SQL expressions and parameter types. Most entries point at log
        /// table columns under the log alias. HostId instead wraps the joined host id in IsNull
        /// with -1 and has no alias, so an unmatched host compares as -1. The parameter type given
        /// with each entry is what the filter uses for that field's values.
        /// </summary>
        private Dictionary<string, OperandField> FillFilterOperandFields()
        {
            return new Dictionary<string, OperandField>
            {
                { "PK", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.PK ), _macroRunLogAlias, ParameterTypeId.BigInt ) },
                { "EventType", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.EventType ), _macroRunLogAlias, ParameterTypeId.Int ) },
                { "EventTime", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.EventTime ), _macroRunLogAlias, ParameterTypeId.DateTime ) },
                { "UserId", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.UserId ), _macroRunLogAlias, ParameterTypeId.Int )},
                { "HostId", new OperandField( Database.SystemFunctions.IsNull(Field<Fields.Hosts>(_hostAlias, Fields.Hosts.HostID), _unknownHostId), string.Empty, ParameterTypeId.Int ) },
                { "MacroMethod", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.MacroMethod ), _macroRunLogAlias, ParameterTypeId.NVarChar )},
                { "MacroName", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.MacroName ), _macroRunLogAlias, ParameterTypeId.NVarChar )},
                { "MacroId", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.MacroId ), _macroRunLogAlias, ParameterTypeId.Int )},
                { "StartTime", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.StartTime ), _macroRunLogAlias, ParameterTypeId.DateTime ) },
                { "EndTime", new OperandField( Field<Fields.MacroRunLog>( _macroRunLogAlias, Fields.MacroRunLog.EndTime ), _macroRunLogAlias, ParameterTypeId.DateTime ) }
            };
        }
    }
}

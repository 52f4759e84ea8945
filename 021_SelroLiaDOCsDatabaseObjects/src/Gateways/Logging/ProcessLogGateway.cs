/*
 * Records process execution logs in the process log system table. Write inserts new entries from a
 * dynamic data table in one multi-row insert. Complete later fills in EndDate and Result for
 * existing entries by joining them on Task against a supplied table of values. Both methods take
 * the same kind of table and do nothing when it is null or empty. Write copies columns by
 * position, so callers must shape the table to the field order that Write declares.
 */
using System;
using System.Data;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using ProcessLog = SelroLia.DOCs.DatabaseObjects.Fields.ProcessLog;
using ValuesToEscapedConverter = SelroLia.DOCs.Database.ValuesToEscapedConverter;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	public class ProcessLogGateway : Gateway
	{
		public ProcessLogGateway( Database.DatabaseGateway database, ClientSessionData session ) : base( database, session )
		{

		}

		public ProcessLogGateway( Gateway gateway ) : base( gateway )
		{

		}

		public void Write( DynamicDataTable logs )
		{
			if( logs == null || logs.RowCount == 0 )
				return;

			// Columns are not looked up by name here: the table's columns are read in their own
			// order and matched by position to these fifteen fields, Task first and Result last.
			var query = new InsertMultipleRowsQueryBuilder( SystemTables.ProcessLog, Database, 9, 4 );
			query.AddField<ProcessLog>( ProcessLog.Task );
			query.AddField<ProcessLog>( ProcessLog.StartDate );
			query.AddField<ProcessLog>( ProcessLog.EndDate );
			query.AddField<ProcessLog>( ProcessLog.Process );
			query.AddField<ProcessLog>( ProcessLog.MainProcess );
			query.AddField<ProcessLog>( ProcessLog.ActiveAction );
			query.AddField<ProcessLog>( ProcessLog.ParentActiveAction );
			query.AddField<ProcessLog>( ProcessLog.Procedure );
			query.AddField<ProcessLog>( ProcessLog.State );
			query.AddField<ProcessLog>( ProcessLog.Transition );
			query.AddField<ProcessLog>( ProcessLog.Event );
			query.AddField<ProcessLog>( ProcessLog.ThreadId );
			query.AddField<ProcessLog>( ProcessLog.ThreadCount );
			query.AddField<ProcessLog>( ProcessLog.TaskCount );
			query.AddField<ProcessLog>( ProcessLog.Result );

			for( int i = 0; i < logs.RowCount; i++ )
			{
				var values = new object[logs.Columns.Count];
				for( int j = 0; j < logs.Columns.Count; j++ )
				{
					var column = logs.Columns[j];
					if( column.Type == DynamicDataType.String )
						values[j] = ValuesToEscapedConverter.EscapeString( query, column.GetStringValue( i ) );
					else if( column.Type == DynamicDataType.Guid )
						values[j] = ValuesToEscapedConverter.EscapeGuid( query, column.GetGuidValue( i ) );
					else if( column.Type == DynamicDataType.DateTime )
					{
						// A nullable DateTime column is cast to its concrete type to read the
						// nullable value. A row with no value, for example an EndDate not yet set,
						// is written as the database's null literal, which Complete can later
						// overwrite.
						if( column.IsNullable )
						{
							var nullableColumn = (NullableDateTimeDynamicDataColumn)column;
							var value = nullableColumn.GetValue( i );
							values[j] = value.HasValue ? ValuesToEscapedConverter.EscapeDateTime( query, value.Value ) : Database.ValuesManager.NullValueString;
						}
						else
						{
							values[j] = ValuesToEscapedConverter.EscapeDateTime( query, column.GetDateTimeValue( i ) );
						}
					}
					else if( column.Type == DynamicDataType.Int32 )
						values[j] = ValuesToEscapedConverter.EscapeInt( query, column.GetInt32Value( i ) );
					else
						values[j] = column.GetWrappedValue( i );
				}

				query.AddRow( values );
			}

			query.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates EndDate and Result on process log rows whose Task matches a row in logs, so the
		/// table must carry Task, EndDate and Result columns. Because the join is inner, log rows
		/// without a matching Task stay unchanged.
		/// </summary>
		public void Complete( DynamicDataTable logs )
		{
			if( logs == null || logs.RowCount == 0 )
				return;

			string tableName = Database.Naming.GetFieldName( "u_logs" );
			// The caller's table is renamed to the database's form of "u_logs" so the join and the
			// field references can address it; this rename stays on the table after the call.
			logs.Name = tableName;

			var query = UpdateQueryBuilder.Create( SystemTables.ProcessLog, Database );
			query.FromTable = query.Table( SystemTables.ProcessLog );
			// The target table is aliased as "logs" so its columns can be told apart from the
			// same-named columns of the joined values.
			query.TableAlias = query.FromTableAlias = query.Field( "logs" );
			query.SetFieldValue( query.Field<ProcessLog>( ProcessLog.EndDate ), query.Field<ProcessLog>( "u_logs", ProcessLog.EndDate ) );
			query.SetFieldValue( query.Field<ProcessLog>( ProcessLog.Result ), query.Field<ProcessLog>( "u_logs", ProcessLog.Result ) );

			var workingDataJoin = query.AddJoin( tableName, JoinType.Inner );
			workingDataJoin.On.AddTerm( query.Field<ProcessLog>( "logs", ProcessLog.Task ), "=", query.Field<ProcessLog>( "u_logs", ProcessLog.Task ) );
			// The table's rows become a constant select that supplies the joined table's values,
			// linked back to the update as its parent query.
			var workingData = ConstantSelectQueryBuilder.Create( Database, logs, true );
			workingDataJoin.SelectValues = workingData;
			workingData.All = true;
			workingData.ParentQuery = query;

			// One statement updates every matched row.
			query.ExecuteNonQuery();
		}
	}
}

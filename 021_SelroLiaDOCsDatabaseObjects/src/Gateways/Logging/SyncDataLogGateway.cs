/*
 * Stores a batch of sync data log entries in the SyncDataLog system table as one multi-row insert.
 * The Write method declares thirteen target fields, finds the matching source columns in the same
 * order, turns each row's values into escaped form according to column type, and sends every row
 * in a single statement.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Data;


namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    /// <summary>
    /// Both constructors pass their arguments straight to the base Gateway, which provides the
    /// Database used by Write.
    /// </summary>
    public sealed class SyncDataLogGateway : Gateway
    {
        public SyncDataLogGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
        }

        public SyncDataLogGateway(Gateway gateway) : base(gateway)
        {
        }

        public void Write(DynamicDataTable logs)
        {
            // A null or empty table returns before any builder is created, so nothing is sent to
            // the database.
            if (logs is null || logs.RowCount == 0)
                return;

            // The order of these AddField calls sets the position of each value in the arrays
            // later passed to AddRow.
            var gateway = new InsertMultipleRowsQueryBuilder(SystemTables.SyncDataLog, Database);
            gateway.AddField(Fields.SyncDataLog.EventTime);
            gateway.AddField(Fields.SyncDataLog.Transaction);
            gateway.AddField(Fields.SyncDataLog.Description);
            gateway.AddField(Fields.SyncDataLog.ExchangeMode);
            gateway.AddField(Fields.SyncDataLog.ProcessingMode);
            gateway.AddField(Fields.SyncDataLog.MasterDataBinding);
            gateway.AddField(Fields.SyncDataLog.Path);
            gateway.AddField(Fields.SyncDataLog.ExternalPath);
            gateway.AddField(Fields.SyncDataLog.Comment);
            gateway.AddField(Fields.SyncDataLog.ObjectStatus);
            gateway.AddField(Fields.SyncDataLog.Status);
            gateway.AddField(Fields.SyncDataLog.UserId);
            gateway.AddField(Fields.SyncDataLog.HostId);

            // Entries must stay in the same order as the AddField calls above, because value j in
            // each row is written to the j-th field.
            var columns = new List<DynamicDataColumn>(11)
            {
                logs.Find<DateTime>("EventTime"),
                logs.Find<Guid>("Transaction"),
                logs.Find<string>("Description"),
                logs.Find<byte>("ExchangeMode"),
                logs.Find<byte>("ProcessingMode"),
                logs.Find<Guid>("MasterDataBinding"),
                logs.Find<string>("Path"),
                logs.Find<string>("ExternalPath"),
                logs.Find<string>("Comment"),
                logs.Find<byte>("ObjectStatus"),
                logs.Find<byte>("Status"),
                logs.Find<int>("UserId"),
                logs.Find<int>("HostId")
            };

            for (int i = 0; i < logs.RowCount; i++)
            {
                // A new array is built for every row and sized to the column count, so each row
                // here carries thirteen values.
                var valueCollection = new object[columns.Count];
                for (int j = 0; j < columns.Count; j++)
                {
                    var column = columns[j];
                    // Each known column type is escaped through the converter using this builder.
                    // Any other type falls back to the column's wrapped value without going
                    // through the converter.
                    if (column.Type == DynamicDataType.String)
                        valueCollection[j] = ValuesToEscapedConverter.EscapeString(gateway, column.GetStringValue(i));
                    else if (column.Type == DynamicDataType.Guid)
                        valueCollection[j] = ValuesToEscapedConverter.EscapeGuid(gateway, column.GetGuidValue(i));
                    else if (column.Type == DynamicDataType.DateTime)
                        valueCollection[j] = ValuesToEscapedConverter.EscapeDateTime(gateway, column.GetDateTimeValue(i));
                    else if (column.Type == DynamicDataType.Byte)
                        valueCollection[j] = ValuesToEscapedConverter.EscapeByte(gateway, column.GetByteValue(i));
                    else if (column.Type == DynamicDataType.Int32)
                        valueCollection[j] = ValuesToEscapedConverter.EscapeInt(gateway, column.GetInt32Value(i));
                    else
                        valueCollection[j] = column.GetWrappedValue(i);
                }
                gateway.AddRow(valueCollection);
            }

            // All rows collected in the loop are sent together in one execution.
            gateway.ExecuteNonQuery();
        }
    }
}

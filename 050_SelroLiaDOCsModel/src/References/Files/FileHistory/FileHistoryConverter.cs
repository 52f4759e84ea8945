/*
 * Turns a loaded data set into file history records, one per row of the history table. Each record
 * is built from the file, client view and timestamp columns at that row index.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.References.Files.FileHistory
{
	internal sealed class FileHistoryConverter : Model.Internal.Loaders.LoaderConverter<DynamicDataSet, FileHistoryRecord>
	{
		protected override List<FileHistoryRecord> Convert(DynamicDataSet part)
		{
			DynamicDataTable table = part.Find(FileHistoryContract.TableName);

			// The list is sized to the row count up front; an empty table yields an empty list.
			List<FileHistoryRecord> historyItems = new List<FileHistoryRecord>(table.RowCount);
			StringDynamicDataColumn fileColumn = (StringDynamicDataColumn)table.Find(FileHistoryContract.FileColumn);
			StringDynamicDataColumn clientViewColumn = (StringDynamicDataColumn)table.Find(FileHistoryContract.ClientViewColumn);
			DateTimeDynamicDataColumn timestampColumn = (DateTimeDynamicDataColumn)table.Find(FileHistoryContract.TimestampColumn);
			for (int rowIndex = 0; rowIndex < table.RowCount; rowIndex++)
				historyItems.Add(new FileHistoryRecord(fileColumn.GetValue(rowIndex), clientViewColumn.GetValue(rowIndex), timestampColumn.GetValue(rowIndex)));

			return historyItems;
		}
	}
}

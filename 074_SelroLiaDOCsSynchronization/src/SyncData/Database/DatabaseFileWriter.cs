/*
 * Writes delimited text database files directly on disk, using the adapter's connection parameters
 * for the path and delimiter. AddColumns rewrites an existing file so that each line gains the new
 * columns. Write sends the first table of a data set to the configured file and each further table
 * to a numbered sibling file. CheckingFile inspects an existing file to decide whether a header
 * and a leading line break are needed before appending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;
using ConnectionParameters = SelroLia.DOCs.SqlMapper.Databases.ConnectionParameters;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal static class DatabaseFileWriter
	{
		/// <summary>
		/// An empty file is left as it is. The whole file is rewritten in UTF-8, and lines are
		/// rejoined with AppendLine, so they take the environment's line ending.
		/// </summary>
		public static void AddColumns(DatabaseAdapter databaseConnection, IReadOnlyCollection<FieldInfo> fields)
		{
			ConnectionParameters parameters = databaseConnection.DatabaseParameters;

			string filePath = parameters.ServerName;
			string delimeter = parameters.GetDelimeter();
			bool columnNamesInFirstRow = parameters.ColumnNamesInFirstRow;

			string[] lines = File.ReadAllLines(filePath);
			if (lines.Length == 0)
			{
				return;
			}

			StringBuilder builder = CacheStringBuilder.GetBuilder();
			string addingEmptyData = null;
			// One delimiter per new field, so that each field gets an empty value. For example,
			// two fields with "," give ",,".
			for (int i = 0; i < fields.Count; i++)
			{
				addingEmptyData += delimeter;
			}

			// With a header row, the first line gains the field names instead of empty values.
			if (columnNamesInFirstRow)
			{
				builder.Append(lines[0]);
				foreach (var field in fields)
				{
					builder.Append(delimeter).Append(field.Name);
				}
			}
			else
			{
				builder.Append(lines[0]).Append(addingEmptyData);
			}

			for (int i = 1; i < lines.Length; i++)
			{
				builder.AppendLine().Append(lines[i]).Append(addingEmptyData);
			}

			string fileData = builder.GetString();
			File.WriteAllText(filePath, fileData, Encoding.UTF8);
		}

		/// <summary>
		/// Nothing is written when the data set has no tables.
		/// </summary>
		public static void Write(DatabaseAdapter databaseConnection, DatabaseInfo schema, DynamicDataSet data)
		{
			if (data.Tables.IsNullOrEmpty())
			{
				return;
			}

			ConnectionParameters parameters = databaseConnection.DatabaseParameters;

			string filePath = parameters.ServerName;
			string delimeter = parameters.Delimiter;
			var (fileExists, hasHeader, hasLineFeed) = CheckingFile(filePath, parameters.ColumnNamesInFirstRow);

			if (delimeter == null)
			{
				// Without a configured delimiter, "txt" files use a tab and every other file type
				// uses a comma.
				delimeter = parameters.FileExtension == "txt" ? "\t" : ",";
			}

			WriteToFile(filePath, delimeter, fileExists, hasHeader, hasLineFeed, data.Tables[0]);

			if (data.Tables.Count == 1)
			{
				return;
			}

			int extensionIndex = filePath.LastIndexOf('.');
			for (int i = 1; i < data.Tables.Count; i++)
			{
				// The number is inserted before the extension, so "data.csv" receives its second
				// table as "data (2).csv" and its third as "data (3).csv".
				string newFilePath = $"{filePath.Substring(0, extensionIndex)} ({i + 1}){filePath.Substring(extensionIndex)}";
				(fileExists, hasHeader, hasLineFeed) = CheckingFile(newFilePath, parameters.ColumnNamesInFirstRow);
				WriteToFile(newFilePath, delimeter, fileExists, hasHeader, hasLineFeed, data.Tables[i]);
			}
		}

		/// <summary>
		/// A line break precedes the first row only when hasLineFeed is set, so appended rows start
		/// on a new line. With no columns, an empty string is still written or appended.
		/// </summary>
		private static void WriteToFile(string filePath, string delimiter, bool fileExists, bool hasHeader, bool hasLineFeed, DynamicDataTable dataTable)
		{
			var columns = dataTable.Columns;
			var builder = CacheStringBuilder.GetBuilder();

			if (columns.Count > 0)
			{
				if (hasHeader)
				{
					builder.Append(columns[0].Name);
					for (int i = 1; i < columns.Count; i++)
					{
						builder.Append(delimiter).Append(columns[i].Name);
					}
				}

				if (dataTable.RowCount > 0)
				{
					if (hasLineFeed)
					{
						builder.AppendLine();
					}
					AppendRow(builder, columns, 0, delimiter);
					for (int i = 1; i < dataTable.RowCount; i++)
					{
						builder.AppendLine();
						AppendRow(builder, columns, i, delimiter);
					}
				}
			}

			string fileData = builder.GetString();

			if (fileExists)
			{
				File.AppendAllText(filePath, fileData);
			}
			else
			{
				File.WriteAllText(filePath, fileData, Encoding.UTF8);
			}
		}

		private static void AppendRow(StringBuilder builder, System.Collections.Generic.List<DynamicDataColumn> columns, int rowIndex, string delimiter)
		{
			builder.Append(columns[0].GetStringValue(ref rowIndex));

			for (int j = 1; j < columns.Count; j++)
			{
				builder.Append(delimiter).Append(columns[j].GetStringValue(ref rowIndex));
			}
		}

		/// <summary>
		/// A missing or empty file lets the header setting decide both the header and the leading
		/// line break. A non-empty file never gets a header, and gets a line break only when its
		/// last byte is not '\n'. For example, a file ending in "a,b\n" gets no extra break.
		/// </summary>
		private static (bool fileExists, bool hasHeader, bool hasLineFeed) CheckingFile(string filePath, bool hasHeaderRowSettings)
		{
			bool fileExists = File.Exists(filePath);
			if (!fileExists)
			{
				return (fileExists, hasHeaderRowSettings, hasHeaderRowSettings);
			}

			using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				if (fileStream.Length == 0)
				{
					return (fileExists, hasHeaderRowSettings, hasHeaderRowSettings);
				}
				fileStream.Seek(-1, SeekOrigin.End);
				return (fileExists, false, fileStream.ReadByte() != '\n');
			}
		}
	}
}

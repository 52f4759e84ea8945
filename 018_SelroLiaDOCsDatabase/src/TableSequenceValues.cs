using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// SQL expressions that draw the next value of the sequence behind a table column.
	/// </summary>
	public static class TableSequenceValues
	{
		/// <summary>
		/// Returns the SQL expression (not its value) that takes the next value of the sequence
		/// serving the column <paramref name="fieldName"/> of the group's table, such as
		/// nextval('...') on PostgreSQL. Placed in an INSERT ... SELECT it gives each row its own
		/// value. Throws <see cref="InvalidOperationException"/> when the column has no sequence.
		/// </summary>
		public static string GetNextTableSequenceValueString(this DatabaseGateway database, ParameterGroup table, string fieldName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));
			if (table == null)
				throw new ArgumentNullException(nameof(table));
			if (string.IsNullOrEmpty(fieldName))
				throw new ArgumentNullException(nameof(fieldName));

			string tableName = database.Naming.GetTableNameOnly(table.TableName);
			Sequence sequence = SequencesInfoReader.GetTableSequence(database, tableName, fieldName)
				?? throw new InvalidOperationException($"The column {tableName}.{fieldName} has no sequence");

			string sequenceName = database.Naming.GetTableName(sequence.Name);
			switch (database.DatabaseServer)
			{
				case DatabaseServerType.PostgreSql:
					return PostgreSqlFieldDefinition.GetDefaultSequenceValue(sequenceName);
				case DatabaseServerType.SqlServer:
					return SqlFieldDefinition.GetDefaultSequenceValue(sequenceName);
				case DatabaseServerType.Oracle:
					return OracleFieldDefinition.GetDefaultSequenceValue(sequenceName);
				default:
					throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");
			}
		}
	}
}

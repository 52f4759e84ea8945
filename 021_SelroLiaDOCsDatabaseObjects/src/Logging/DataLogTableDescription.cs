/*
 * Holds one parameter group that has a data log table: its key, Guid, caption, the log table name
 * and whether that table was found in the database.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[DebuggerDisplay("Log table name={DataLogTableName}; Table exists: {DataLogTableExists} Reference key: {ReferencePk} : {ReferenceGuid}")]
	public sealed class DataLogTableDescription
	{
		public DataLogTableDescription(
			int    referencePk,
			Guid   referenceGuid,
			string referenceName,
			string dataLogTableName,
			bool   dataLogTableExists)
		{
			ReferencePk = referencePk;
			ReferenceGuid = referenceGuid;
			ReferenceName = referenceName;
			DataLogTableName = dataLogTableName;
			DataLogTableExists = dataLogTableExists;
		}

		public int ReferencePk { get; }

		public Guid ReferenceGuid { get; }

		public string ReferenceName { get; }

		public string DataLogTableName { get; }

		/// <summary>
		/// This is the only property that can change after construction. It has an internal setter
		/// so DataLogTableDescriptionReader can create each description with false and fill in the
		/// real value after a separate check.
		/// </summary>
		public bool DataLogTableExists { get; internal set; }
	}
}

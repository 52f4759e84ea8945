/*
 * Holds import identity data column by column, with one typed dynamic column per field, each
 * created with the same initial capacity. Rows counts the rows claimed by ImportIdentify
 * instances, and each instance reads and writes its own cells through these columns.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal sealed class ImportIdentifyTable
	{
		public ImportIdentifyTable(int capacity)
		{
			OldId = new Int32DynamicDataColumn("OldId", capacity);
			NewId = new Int32DynamicDataColumn("NewId", capacity);
			Source = new Int32DynamicDataColumn("Source", capacity);
			OldVersion = new Int32DynamicDataColumn("OldVersion", capacity);
			NewGuid = new GuidDynamicDataColumn("NewGuid", capacity);
			Stage = new Int32DynamicDataColumn("Stage", capacity);
			DatabaseId = new Int32DynamicDataColumn("DatabaseId", capacity);
			Updated = new BooleanDynamicDataColumn("Updated", capacity);
		}

		public int Rows { get; set; }

		public Int32DynamicDataColumn OldId { get; }

		public Int32DynamicDataColumn NewId { get; }

		public Int32DynamicDataColumn Source { get; }

		public Int32DynamicDataColumn OldVersion { get; }

		public GuidDynamicDataColumn NewGuid { get; }

		public Int32DynamicDataColumn Stage { get; }

		public Int32DynamicDataColumn DatabaseId { get; }

		public BooleanDynamicDataColumn Updated { get; }

		public void Optimize()
		{
			// rows is a local copy, so any change Optimize makes through ref does not reach Rows.
			// However, the value left by Stage.Optimize is what Updated.Optimize receives.
			var rows = Rows;
			// Only the Stage and Updated columns are optimized and reinitialized; the other six
			// columns are left as they are.
			Stage.Optimize(ref rows);
			Stage.InitRows();
			Updated.Optimize(ref rows);
			Updated.InitRows();
		}

		public override string ToString()
		{
			return string.Format("Count: {0}", Rows);
		}
	}
}

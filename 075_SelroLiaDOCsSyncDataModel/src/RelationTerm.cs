/*
 * Holds a field name, its value column and a row count for selecting rows. The second constructor
 * copies a term and adds a window; for example, Offset 100 and Count 50 cover value rows 100 to
 * 149.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.SyncData.Model
{
	/// <summary>
	/// Term to select modified rows from table
	/// </summary>
	internal sealed class RelationTerm
	{
		public RelationTerm(string fieldName, DynamicDataColumn values, int rowCount)
		{
			FieldName = fieldName;
			Values = values;
			RowCount = rowCount;
		}

		public RelationTerm(RelationTerm relationTerm, int offset, int count) : this(relationTerm.FieldName, relationTerm.Values, relationTerm.RowCount)
		{
			Offset = offset;
			Count = count;
		}

		public string FieldName { get; }
		public DynamicDataColumn Values { get; }
		public int RowCount { get; }
		public int Offset { get; }
		public int Count { get; }
	}
}

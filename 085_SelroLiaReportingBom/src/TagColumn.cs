/*
 * A pair of tag and column name with value equality, so it can serve as a dictionary or set key.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.Reporting.Bom
{
	public class TagColumn
	{
		public TagColumn() : this(string.Empty, string.Empty)
		{
		}

		public TagColumn(string tag, string columnName)
		{
			Tag = tag;
			ColumnName = columnName;
		}

		public string Tag { get; set; }

		public string ColumnName { get; set; }

		#region HashCode

		public override bool Equals(object obj)
		{
			TagColumn other = obj as TagColumn;

			if (other == null)
			{
				return false;
			}

			return string.Compare(Tag, other.Tag) == 0 && string.Compare(ColumnName, other.ColumnName) == 0;
		}

		public override int GetHashCode()
		{
			// Both strings must be non-null here or the call throws. The default constructor sets
			// them to empty.
			return Tag.GetHashCode() ^ ColumnName.GetHashCode();
		}

		public override string ToString()
		{
			return $@"Tag:{Tag} Column:{ColumnName}";
		}
		#endregion
	}
}

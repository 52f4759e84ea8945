using System;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Describes the column behind an enum member of a table enumeration: its name (null - the
	/// member name), type, nullability, size and precision.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class FieldInfoAttribute : Attribute
	{
		public FieldInfoAttribute(DataTypes type = DataTypes.String, bool nullable = false, int size = 0, int precision = 0)
		{
			Type = type;
			Nullable = nullable;
			Size = size;
			Precision = precision;
		}

		public string Name { get; set; }

		public DataTypes Type { get; set; }

		public bool Nullable { get; set; }

		public int Size { get; set; }

		public int Precision { get; set; }

		public override string ToString() => Name;
	}
}

/*
 * Holds one column definition for a table-structure query, checked and fixed at construction, and
 * leaves writing its definition text to a derived class through BuildSql.
 */
using System;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Описание столбца в запросе структуры таблицы; текст определения пишет поставщик.
	/// </summary>
	public abstract class ModifyingField
	{
		protected ModifyingField(TableDDLQuery query, string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
		{
			Query = query ?? throw new ArgumentNullException(nameof(query));
			// A null, empty or whitespace-only name throws ArgumentNullException; size, precision
			// and the default values are stored without checks.
			Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentNullException(nameof(name));
			Type = type;
			Nullable = nullable;
			Size = size;
			Precision = precision;
			DefaultValue = defaultValue;
			DefaultConstraint = defaultConstraint;
		}

		public TableDDLQuery Query { get; }

		public string Name { get; }

		public DataTypes Type { get; }

		public bool Nullable { get; }

		public int Size { get; }

		public int Precision { get; }

		public object DefaultValue { get; }

		public string DefaultConstraint { get; }

		/// <summary>
		/// Each derived class appends the column definition to builder; no SqlContext is passed in.
		/// </summary>
		internal abstract void BuildSql(StringBuilder builder);

		public override string ToString() => Name;
	}
}

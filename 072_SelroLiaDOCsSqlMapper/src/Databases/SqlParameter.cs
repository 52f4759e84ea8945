/*
 * Describes one query parameter: its name, data type, nullability and maximum size, which is -1 by
 * default. Its value can be changed after construction only from inside this assembly.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public sealed class SqlParameter
	{
		public SqlParameter(String name, Object value, DataTypes type, Boolean nullable = true, Int32 maxSize = -1)
		{
			// An empty name, or one containing a space, is rejected with ArgumentNullException.
			if(String.IsNullOrEmpty(name) || name.IndexOf(' ') >= 0) throw new ArgumentNullException(nameof(name));
			Name = name;
			Type = type;
			Nullable = nullable;
			MaxSize = maxSize;
			Value = value;
		}

		public String Name { get; }
		public DataTypes Type { get; }
		public Boolean Nullable { get; }
		public Int32 MaxSize { get; }
		public Object Value { get; internal set; }

		public override string ToString() => $"{Name}: {Value ?? "NULL"}";
	}
}

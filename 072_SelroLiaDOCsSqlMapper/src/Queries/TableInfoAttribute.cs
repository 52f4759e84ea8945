/*
 * An attribute for enums that holds an optional name. ToString returns that name, which may be
 * null.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	[AttributeUsage(AttributeTargets.Enum)]
	public sealed class TableInfoAttribute : Attribute
	{
		public TableInfoAttribute(string name = null)
		{
			Name = name;
		}

		public string Name { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}

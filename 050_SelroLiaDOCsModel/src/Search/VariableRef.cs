/*
 * Holds a variable name. Cloning copies the name, and ToString turns null into an empty string.
 */
using System;

namespace SelroLia.DOCs.Model.Search
{
	internal sealed class VariableRef : ICloneable
	{
		public VariableRef(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public override string ToString() => Name ?? string.Empty;

		object ICloneable.Clone() => new VariableRef(Name);
	}
}

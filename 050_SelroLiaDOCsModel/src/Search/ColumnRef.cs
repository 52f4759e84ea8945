/*
 * Wraps a column name in an immutable, cloneable value whose text form is the name, or an empty
 * string when the name is null.
 */
using System;

namespace SelroLia.DOCs.Model.Search
{
    internal sealed class ColumnRef : ICloneable
    {
        public ColumnRef(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name ?? string.Empty;

        object ICloneable.Clone() => new ColumnRef(Name);
    }
}

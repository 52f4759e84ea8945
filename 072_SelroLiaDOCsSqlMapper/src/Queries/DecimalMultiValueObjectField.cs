/*
 * Adapts a list of objects into a decimal column. The selector is run on element rowIndex whenever
 * a row is read, and RowCount tracks the list's current size. The context overload delegates to
 * ParameterProcessing.ConstructDecimal. The two database-only overloads are identical because a
 * decimal has no null case that would need a typed NULL.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class DecimalMultiValueObjectField<T> : MultiValueField<decimal>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, decimal> _getValue;

        public DecimalMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, decimal> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        /// <summary>
        /// Read live from the list. For a list of 3 objects the valid rows are 0 to 2, and this
        /// class does no bounds check of its own, leaving that to the list's indexer.
        /// </summary>
        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Decimal;
        public override Type LanguageType => typeof(decimal);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDecimal(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override decimal GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

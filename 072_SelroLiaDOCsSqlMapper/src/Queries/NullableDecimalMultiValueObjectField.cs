/*
 * Wraps a list of objects as a nullable decimal column whose row values the selector produces each
 * time a row index is read. A null value becomes the literal NULL on the untyped path and a null
 * typed as DataTypes.Decimal on the typed path. On the context path it is passed through untouched
 * to ParameterProcessing.ConstructNullableDecimal. Present values are unwrapped and escaped as
 * decimal.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class NullableDecimalMultiValueObjectField<T> : MultiValueField<decimal?>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, decimal?> _getValue;

        public NullableDecimalMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, decimal?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Decimal;
        public override Type LanguageType => typeof(decimal?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableDecimal(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            // HasValue is checked before .Value because reading .Value on a null decimal? throws
            // InvalidOperationException.
            if (!value.HasValue)
                return "NULL";
            return database.Escaping.Escape(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            if (!value.HasValue)
                return database.Escaping.EscapeNullWithType(DataTypes.Decimal);
            return database.Escaping.Escape(value.Value);
        }

        internal override decimal? GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

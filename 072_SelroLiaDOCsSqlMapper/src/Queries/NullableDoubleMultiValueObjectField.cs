/*
 * Supplies a nullable double column from a list of objects, calling the selector on element
 * rowIndex whenever a value or its SQL text is needed; nothing is cached. The untyped escape
 * writes nulls as the bare literal NULL, and the typed escape writes them as
 * EscapeNullWithType(DataTypes.Double). The context overload hands the double? as it is to
 * ParameterProcessing.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class NullableDoubleMultiValueObjectField<T> : MultiValueField<double?>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, double?> _getValue;

        public NullableDoubleMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, double?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Double;
        public override Type LanguageType => typeof(double?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableDouble(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            if (!value.HasValue)
                return "NULL";
            return database.Escaping.Escape(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            // The type tag matches the Type property, so a typed null carries the same
            // DataTypes.Double as the non-null rows of this column.
            if (!value.HasValue)
                return database.Escaping.EscapeNullWithType(DataTypes.Double);
            return database.Escaping.Escape(value.Value);
        }

        internal override double? GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

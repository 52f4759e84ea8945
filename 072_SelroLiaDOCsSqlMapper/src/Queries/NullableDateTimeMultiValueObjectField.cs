/*
 * Backs a nullable DateTime column with a list of objects and a selector run on demand for each
 * row, with RowCount always equal to the list's current count. Null values are handled differently
 * on each path: the untyped escape gives a bare NULL, the typed one gives
 * EscapeNullWithType(DataTypes.DateTime), and the context overload passes the raw DateTime? to
 * ParameterProcessing. Non-null values go to the general Escape, as in the non-nullable DateTime
 * field.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class NullableDateTimeMultiValueObjectField<T> : MultiValueField<DateTime?>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, DateTime?> _getValue;

        public NullableDateTimeMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.DateTime;
        public override Type LanguageType => typeof(DateTime?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableDateTime(database, context, _getValue(_objects[rowIndex]));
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
            if (!value.HasValue)
                return database.Escaping.EscapeNullWithType(DataTypes.DateTime);
            // The value is unwrapped here, so only a real DateTime reaches Escape, never a null.
            return database.Escaping.Escape(value.Value);
        }

        internal override DateTime? GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

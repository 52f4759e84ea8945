/*
 * Exposes a nullable short column for a list of objects, calling the selector on element rowIndex
 * on each read and sizing the column by the list's current Count. Null rows come out as NULL from
 * the untyped escape and as EscapeNullWithType(DataTypes.Short) from the typed escape, and they
 * pass unchanged into ParameterProcessing on the context path. Present values are unwrapped and
 * escaped as short.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class NullableShortMultiValueObjectField<T> : MultiValueField<short?>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, short?> _getValue;

        public NullableShortMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, short?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Short;
        public override Type LanguageType => typeof(short?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableShort(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // The selector result is held in a local, so the null test and the unwrap see the same
            // value and the selector runs only once.
            var value = _getValue(_objects[rowIndex]);
            if (!value.HasValue)
                return "NULL";
            return database.Escaping.Escape(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            if (!value.HasValue)
                return database.Escaping.EscapeNullWithType(DataTypes.Short);
            return database.Escaping.Escape(value.Value);
        }

        internal override short? GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

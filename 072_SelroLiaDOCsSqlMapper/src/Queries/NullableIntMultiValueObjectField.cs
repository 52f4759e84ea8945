/*
 * Presents a list of objects as a nullable int column, running the selector on the object at the
 * given index on every access to get each row's value. On the untyped path a null becomes the
 * literal NULL, and on the typed path it becomes EscapeNullWithType(DataTypes.Int). The context
 * path passes the int? straight to ParameterProcessing. Non-null values are unwrapped and escaped
 * as int.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class NullableIntMultiValueObjectField<T> : MultiValueField<int?>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, int?> _getValue;

        public NullableIntMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, int?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Int;
        public override Type LanguageType => typeof(int?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableInt(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            // Example: if the selector returns 5, 7 and null for three objects, row 2 gives NULL
            // here, while rows 0 and 1 give Escape(5) and Escape(7).
            if (!value.HasValue)
                return "NULL";
            return database.Escaping.Escape(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            if (!value.HasValue)
                return database.Escaping.EscapeNullWithType(DataTypes.Int);
            return database.Escaping.Escape(value.Value);
        }

        internal override int? GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

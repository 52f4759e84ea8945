/*
 * Builds a nullable long column on top of a list of objects and a selector, reading row values at
 * the requested index only when they are asked for. GetEscapedString renders a missing value as a
 * bare NULL, and GetEscapedStringWithType renders it as a null typed DataTypes.Long. When a
 * SqlContext is supplied, the missing value is left to ParameterProcessing.ConstructNullableLong.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class NullableLongMultiValueObjectField<T> : MultiValueField<long?>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, long?> _getValue;

        public NullableLongMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, long?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Long;
        public override Type LanguageType => typeof(long?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableLong(database, context, _getValue(_objects[rowIndex]));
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
            // Unlike the untyped overload, here the null is built by the database's escaping with
            // DataTypes.Long, matching the Type property.
            if (!value.HasValue)
                return database.Escaping.EscapeNullWithType(DataTypes.Long);
            return database.Escaping.Escape(value.Value);
        }

        internal override long? GetValue(int rowIndex)
        {
            // Returns the raw long?, null included; nothing is substituted on this path.
            return _getValue(_objects[rowIndex]);
        }
    }
}

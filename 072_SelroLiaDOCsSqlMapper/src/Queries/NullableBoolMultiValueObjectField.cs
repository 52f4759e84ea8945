/*
 * Exposes a nullable bool column over a list of objects, computing each row through a selector at
 * read time. Null rows are handled separately on each path: the context overload passes the bool?
 * unchanged to ParameterProcessing, the plain overload emits the bare literal NULL, and the typed
 * overload asks the database's escaping for a NULL tagged as DataTypes.Bool. On both database-only
 * paths, non-null rows are unwrapped and escaped as bool.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class NullableBoolMultiValueObjectField<T> : MultiValueField<bool?>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, bool?> _getValue;

        public NullableBoolMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, bool?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Bool;
        public override Type LanguageType => typeof(bool?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableBool(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            // When the selector yields null for this row, returns NULL directly without consulting
            // database.Escaping.
            if (!value.HasValue)
                return "NULL";
            return database.Escaping.Escape(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            if (!value.HasValue)
                return database.Escaping.EscapeNullWithType(DataTypes.Bool);
            return database.Escaping.Escape(value.Value);
        }

        internal override bool? GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

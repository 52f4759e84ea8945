/*
 * Adapts a list of objects into a string column, taking each row's text from the selector when it
 * is read, with no caching. Both database-only overloads pass the selector's result straight to
 * Escape with no null check of their own, so a null string reaches Escape unchanged. The context
 * overload forwards the value to ParameterProcessing.ConstructString.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class StringMultiValueObjectField<T> : MultiValueField<string>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, string> _getValue;

        public StringMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, string> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        /// <summary>
        /// Tracks the list live: RowCount is read from Count each time and never stored.
        /// </summary>
        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.String;
        public override Type LanguageType => typeof(string);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructString(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override string GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

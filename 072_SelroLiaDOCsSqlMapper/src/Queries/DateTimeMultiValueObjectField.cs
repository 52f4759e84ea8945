/*
 * Turns a list of objects into a DateTime column whose row values come from a selector called on
 * demand at the given index. It differs from the Date and Time fields only in its DataTypes tag
 * and in calling the general Escape overload rather than EscapeDate or EscapeTime. Nothing is
 * cached, so reading a row twice calls the selector twice.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class DateTimeMultiValueObjectField<T> : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, DateTime> _getValue;

        public DateTimeMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, DateTime> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.DateTime;
        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDateTime(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // Calls plain Escape with a DateTime argument. Both overloads return the same text
            // because the value cannot be null.
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override DateTime GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

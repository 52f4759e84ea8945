/*
 * Presents a list of objects as a date-typed column, computing each row by running the selector on
 * the element at the requested index each time a value is asked for. Values travel as DateTime but
 * are tagged DataTypes.Date. Both escape overloads call EscapeDate, while the context overload
 * goes to ParameterProcessing.ConstructDate instead.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class DateMultiValueObjectField<T> : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, DateTime> _getValue;

        public DateMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, DateTime> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Date;
        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDate(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // Gives the same output as the typed overload below, because a DateTime value can
            // never be null.
            return database.Escaping.EscapeDate(_getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.EscapeDate(_getValue(_objects[rowIndex]));
        }

        internal override DateTime GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

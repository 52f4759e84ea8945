/*
 * Presents a list of objects as a column of DateTime values, selected per row on demand, but
 * tagged DataTypes.Time and escaped with EscapeTime. The Date, DateTime and Time fields share the
 * DateTime language type and differ only in that tag and in which escaping method they call. The
 * context overload goes through ParameterProcessing.ConstructTime.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class TimeMultiValueObjectField<T> : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, DateTime> _getValue;

        public TimeMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, DateTime> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Time;
        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructTime(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // Both database-only overloads call EscapeTime, so typed and untyped output agree for
            // every row.
            return database.Escaping.EscapeTime(_getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.EscapeTime(_getValue(_objects[rowIndex]));
        }

        internal override DateTime GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}

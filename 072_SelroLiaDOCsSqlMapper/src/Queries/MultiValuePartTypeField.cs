/*
 * Adapts a list of caller-supplied objects into typed multi-row columns: each class pairs an
 * IReadOnlyList<T> with a getter delegate and turns the value for a given row into SQL text for
 * one database type. Every value is read through the delegate at the moment a row is rendered, so
 * the objects are never snapshotted. Each class offers three renderings: one routed through
 * ParameterProcessing with a SqlContext, a plain escaped literal, and a literal whose null form
 * carries a type. The nullable classes cover the whole list, while the "Part" classes expose a
 * window chosen by an offset and a count.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Column of nullable dates drawn from every object in the list; a null from the getter is kept
    /// as null rather than replaced by a default date.
    /// </summary>
    internal sealed class NullableDateMultiValueObjectField<T> : MultiValueField<DateTime?>
    {
        /// <summary>
        /// The list is stored by reference, so objects added, removed or changed before rendering
        /// are seen by every later call.
        /// </summary>
        private readonly IReadOnlyList<T> _objects;

        /// <summary>
        /// Invoked once per render call and per row, never cached, so a getter with side effects
        /// runs again on each call.
        /// </summary>
        private readonly Func<T, DateTime?> _getValue;

        public NullableDateMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        /// <summary>
        /// No offset or count exists here, so row indexes map one to one onto list positions, and
        /// an empty list gives zero rows.
        /// </summary>
        public override int RowCount => _objects.Count;

        public override DataTypes Type => DataTypes.Date;

        public override Type LanguageType => typeof(DateTime?);

        /// <summary>
        /// Hands the raw nullable value to ParameterProcessing, which receives the null case itself
        /// instead of having it resolved here.
        /// </summary>
        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableDate(database, context, _getValue(_objects[rowIndex]));
        }

        /// <summary>
        /// Null becomes the bare keyword NULL with no type attached, and only a present value goes
        /// through the date escaper.
        /// </summary>
        internal override string GetEscapedString(Database database, int rowIndex)
        {
            DateTime? value = _getValue(_objects[rowIndex]);

            return value is null ? "NULL" : database.Escaping.EscapeDate(value.Value);
        }

        /// <summary>
        /// Unlike the untyped overload, a null row is rendered by EscapeNullWithType so the output
        /// carries a type for the missing value; the type passed is DataTypes.DateTime, while a
        /// present value still uses EscapeDate.
        /// </summary>
        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            DateTime? value = _getValue(_objects[rowIndex]);

            return value is null ? database.Escaping.EscapeNullWithType(DataTypes.DateTime) : database.Escaping.EscapeDate(value.Value);
        }

        /// <summary>
        /// Gives the raw value for the row without escaping, for callers that need the value itself
        /// rather than SQL text.
        /// </summary>
        internal override DateTime? GetValue(int rowIndex) => _getValue(_objects[rowIndex]);
    }

    /// <summary>
    /// Nullable counterpart for time-of-day values held in DateTime, covering the entire list like
    /// the nullable date column.
    /// </summary>
    internal sealed class NullableTimeMultiValueObjectField<T> : MultiValueField<DateTime?>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly Func<T, DateTime?> _getValue;

        public NullableTimeMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;

        /// <summary>
        /// Reported as Time even though the language type is DateTime?, so the SQL type, not the
        /// .NET type, decides how values are formatted.
        /// </summary>
        public override DataTypes Type => DataTypes.Time;

        public override Type LanguageType => typeof(DateTime?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // The SqlContext overload leaves null handling to ConstructNullableTime and passes the
            // value through unchanged.
            return ParameterProcessing.ConstructNullableTime(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            DateTime? value = _getValue(_objects[rowIndex]);

            // EscapeTime is applied only to the unwrapped value; calling it on a null row is
            // avoided by the check.
            return value is null ? "NULL" : database.Escaping.EscapeTime(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            DateTime? value = _getValue(_objects[rowIndex]);

            // Here the typed null uses DataTypes.Time, matching the column's reported Type.
            return value is null ? database.Escaping.EscapeNullWithType(DataTypes.Time) : database.Escaping.EscapeTime(value.Value);
        }

        internal override DateTime? GetValue(int rowIndex) => _getValue(_objects[rowIndex]);
    }

    /// <summary>
    /// Nullable Guid column over the full list, rendered with the general Escape overload for Guid
    /// rather than a date or time escaper.
    /// </summary>
    internal sealed class NullableGuidMultiValueObjectField<T> : MultiValueField<Guid?>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly Func<T, Guid?> _getValue;

        public NullableGuidMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, Guid?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;

        public override DataTypes Type => DataTypes.Guid;

        public override Type LanguageType => typeof(Guid?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableGuid(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            Guid? value = _getValue(_objects[rowIndex]);

            // A missing Guid is written as NULL; a present one is unwrapped with Value before
            // escaping, since the escaper takes a non-nullable Guid.
            return value is null ? "NULL" : database.Escaping.Escape(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            Guid? value = _getValue(_objects[rowIndex]);

            // The typed null form names DataTypes.Guid, the same type the column reports.
            return value is null ? database.Escaping.EscapeNullWithType(DataTypes.Guid) : database.Escaping.Escape(value.Value);
        }

        internal override Guid? GetValue(int rowIndex) => _getValue(_objects[rowIndex]);
    }

    /// <summary>
    /// Boolean column over a window of the list; rows are counted from _offset, so row 0 is the
    /// object at position _offset.
    /// </summary>
    internal sealed class BoolMultiValuePartObjectField<T> : MultiValueField<bool>
    {
        private readonly IReadOnlyList<T> _objects;

        /// <summary>
        /// Starting list position of the window; it must be no greater than the list's count, or
        /// RowCount comes out negative.
        /// </summary>
        private readonly int _offset;

        /// <summary>
        /// Row count of the window; zero or any negative value means the window runs to the end of
        /// the list.
        /// </summary>
        private readonly int _count;

        private readonly Func<T, bool> _getValue;

        public BoolMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, bool> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        /// <summary>
        /// For a list of 10 objects with offset 4: count 3 gives 3 rows (positions 4 to 6), and
        /// count 0 gives 10 - 4 = 6 rows (positions 4 to 9). A positive count is not checked
        /// against the list length here.
        /// </summary>
        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Bool;

        public override Type LanguageType => typeof(bool);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // The row index is shifted by _offset before indexing; no range check is made, so the
            // list's own indexer decides what an out-of-range row does.
            return ParameterProcessing.ConstructBool(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        /// <summary>
        /// A non-nullable bool has no null case, so the typed rendering has nothing to add and
        /// produces the same text as the untyped one.
        /// </summary>
        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override bool GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Byte column over a window of the list, built like the boolean column with an offset and an
    /// optional count.
    /// </summary>
    internal sealed class ByteMultiValuePartObjectField<T> : MultiValueField<byte>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, byte> _getValue;

        public ByteMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, byte> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        /// <summary>
        /// With offset 0 and count 0 the window is the whole list; with offset equal to the list's
        /// count it is empty.
        /// </summary>
        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Byte;

        public override Type LanguageType => typeof(byte);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // Routed through ConstructByte with the SqlContext; the other two overloads escape the
            // literal directly instead.
            return ParameterProcessing.ConstructByte(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override byte GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of 16-bit integers over a windowed slice of the objects.
    /// </summary>
    internal sealed class ShortMultiValuePartObjectField<T> : MultiValueField<short>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, short> _getValue;

        public ShortMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, short> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        /// <summary>
        /// A count larger than the rows left after the offset is still reported as given, so
        /// reading the last rows would index past the list.
        /// </summary>
        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Short;

        public override Type LanguageType => typeof(short);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // The getter is called on the object at rowIndex + _offset, so for offset 2, row 0
            // reads the third object.
            return ParameterProcessing.ConstructShort(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            // Same escaped literal as the untyped overload, since a short cannot be null.
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override short GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of 32-bit integers over a window of the list; offset and count are fixed at
    /// construction.
    /// </summary>
    internal sealed class IntMultiValuePartObjectField<T> : MultiValueField<int>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, int> _getValue;

        public IntMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, int> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        /// <summary>
        /// The window is recomputed on every read, so with count 0 a list that grows after
        /// construction yields more rows.
        /// </summary>
        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Int;

        public override Type LanguageType => typeof(int);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // ConstructInt receives the extracted value and the context; this class does no
            // formatting of its own on this path.
            return ParameterProcessing.ConstructInt(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override int GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of 64-bit integers over a window of the list.
    /// </summary>
    internal sealed class LongMultiValuePartObjectField<T> : MultiValueField<long>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, long> _getValue;

        public LongMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, long> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        /// <summary>
        /// Example: 5 objects, offset 5, count 0 gives 0 rows; offset 1, count 2 gives rows at
        /// positions 1 and 2.
        /// </summary>
        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Long;

        public override Type LanguageType => typeof(long);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructLong(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // The long overload of Escape is chosen by the argument type, so the literal text
            // depends on that escaper.
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override long GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of single-precision floats read from a window of the objects.
    /// </summary>
    internal sealed class FloatMultiValuePartObjectField<T> : MultiValueField<float>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, float> _getValue;

        public FloatMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, float> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Float;

        public override Type LanguageType => typeof(float);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // Passes the float as returned by the getter; any rounding or formatting happens
            // inside ConstructFloat.
            return ParameterProcessing.ConstructFloat(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override float GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of double-precision values over a window of the list.
    /// </summary>
    internal sealed class DoubleMultiValuePartObjectField<T> : MultiValueField<double>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, double> _getValue;

        public DoubleMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, double> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Double;

        public override Type LanguageType => typeof(double);
       
        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // The context-based path for doubles, delegating to ConstructDouble with the value for
            // the shifted row.
            return ParameterProcessing.ConstructDouble(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            // Identical to the untyped overload because no null case exists for double.
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override double GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of decimal values over a window of the list.
    /// </summary>
    internal sealed class DecimalMultiValuePartObjectField<T> : MultiValueField<decimal>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, decimal> _getValue;

        public DecimalMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, decimal> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        /// <summary>
        /// Negative counts take the same branch as zero, since only a count above zero is used as
        /// given.
        /// </summary>
        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Decimal;

        public override Type LanguageType => typeof(decimal);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // Decimal values reach ConstructDecimal unchanged from the getter.
            return ParameterProcessing.ConstructDecimal(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override decimal GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Text column over a window of the list; strings are reference types, so the getter can return
    /// null here even though no null branch exists in this class.
    /// </summary>
    internal sealed class StringMultiValuePartObjectField<T> : MultiValueField<string>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, string> _getValue;

        public StringMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, string> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.String;

        public override Type LanguageType => typeof(string);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // The string goes to ConstructString as returned, with no trimming or null check in
            // this class.
            return ParameterProcessing.ConstructString(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            // The typed and untyped renderings are the same single Escape call, so any null
            // returned by the getter is left to the escaper in both.
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of full date-and-time values over a window of the list, escaped with the general
    /// DateTime overload.
    /// </summary>
    internal sealed class DateTimeMultiValuePartObjectField<T> : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, DateTime> _getValue;

        public DateTimeMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, DateTime> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.DateTime;

        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDateTime(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // Uses Escape rather than EscapeDate or EscapeTime, so both the date and the time of
            // day are kept in the literal.
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override DateTime GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of dates held in DateTime over a window of the list; it reports Date and escapes with
    /// EscapeDate, unlike the date-and-time column.
    /// </summary>
    internal sealed class DateMultiValuePartObjectField<T> : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, DateTime> _getValue;

        public DateMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, DateTime> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Date;

        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDate(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // EscapeDate is applied to the whole DateTime; which parts appear in the literal is
            // decided by that escaper.
            return database.Escaping.EscapeDate(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            // Same date literal as the untyped overload, since a non-nullable DateTime has no null
            // case.
            return database.Escaping.EscapeDate(_getValue(_objects[rowIndex + _offset]));
        }

        internal override DateTime GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Column of times of day held in DateTime over a window of the list, reported as Time and
    /// escaped with EscapeTime.
    /// </summary>
    internal sealed class TimeMultiValuePartObjectField<T> : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, DateTime> _getValue;

        public TimeMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, DateTime> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Time;

        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // ConstructTime receives the whole DateTime value for the shifted row, along with the
            // database and the context.
            return ParameterProcessing.ConstructTime(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // EscapeTime formats the DateTime taken from the object at rowIndex + _offset.
            return database.Escaping.EscapeTime(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.EscapeTime(_getValue(_objects[rowIndex + _offset]));
        }

        internal override DateTime GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }

    /// <summary>
    /// Non-nullable Guid column over a window of the list; each row is escaped with the same Guid
    /// overload as the nullable column's present values.
    /// </summary>
    internal sealed class GuidMultiValuePartObjectField<T> : MultiValueField<Guid>
    {
        private readonly IReadOnlyList<T> _objects;

        private readonly int _offset;

        private readonly int _count;

        private readonly Func<T, Guid> _getValue;

        public GuidMultiValuePartObjectField(string name, IReadOnlyList<T> objects, int offset, int count, Func<T, Guid> getValue) : base(name)
        {
            _objects  = objects;
            _offset   = offset;
            _count    = count;
            _getValue = getValue;
        }

        /// <summary>
        /// Follows the same window rule as the other windowed columns: a positive count is used as
        /// given, otherwise every object from the offset onward.
        /// </summary>
        public override int RowCount => _count > 0 ? _count : (_objects.Count - _offset);
        
        public override DataTypes Type => DataTypes.Guid;

        public override Type LanguageType => typeof(Guid);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // Passes the Guid and context to ConstructGuid for the row at position rowIndex +
            // _offset.
            return ParameterProcessing.ConstructGuid(database, context, _getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex + _offset]));
        }

        /// <summary>
        /// Raw Guid for the shifted row, read through the getter on each call.
        /// </summary>
        internal override Guid GetValue(int rowIndex) => _getValue(_objects[rowIndex + _offset]);
    }
}

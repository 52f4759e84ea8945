/*
 * Holds one named column of values, one value per row, and renders any row as SQL text for a given
 * Database. The non-generic base class sets the contract that every column meets. That contract is
 * a name that is not blank, a row count, a DataTypes tag plus a CLR type, boxed access by row
 * index, and three ways to render a row. The generic layer derives boxed access from a typed
 * GetValue, so each concrete column only stores its list and chooses its rendering calls. The
 * overload that takes a SqlContext hands the value to a ParameterProcessing.Construct* method,
 * while the two overloads without one call database.Escaping directly. No row index is
 * range-checked in this file, so an index outside 0..RowCount-1 is left to the stored list's
 * indexer.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Bridges the untyped and typed views of a column: a subclass implements only GetValue, and
    /// GetWrappedValue is sealed here so the boxed and typed results can never differ.
    /// </summary>
    public abstract class MultiValueField<T> : MultiValueField
    {
        internal sealed override object GetWrappedValue(int rowIndex)
        {
            // Returning T as object boxes value types; for a bool? column a null row comes back as
            // a null reference and a non-null row boxes as a plain bool.
            return GetValue(rowIndex);
        }

        /// <summary>
        /// Typed read of one row for callers that know T; each subclass answers straight from its
        /// stored list.
        /// </summary>
        internal abstract T GetValue(int rowIndex);

        /// <summary>
        /// Only forwards the name; the blank-name check happens in the non-generic constructor.
        /// </summary>
        protected MultiValueField(string name) : base(name) { }
    }

    /// <summary>
    /// The non-generic root lets columns of different element types share one static type, so code
    /// that renders rows can work through these abstract members without knowing T.
    /// </summary>
    public abstract class MultiValueField
    {
        /// <summary>
        /// Set once in the constructor and guaranteed non-blank by the check there.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Each subclass reports the length of its own list; nothing in this file compares row
        /// counts across columns.
        /// </summary>
        public abstract int RowCount { get; }

        /// <summary>
        /// Type and LanguageType are not interchangeable: Date, Time and DateTime columns all
        /// report typeof(DateTime), and the nullable bool column reports DataTypes.Bool, so only
        /// the pair identifies a column kind.
        /// </summary>
        public abstract DataTypes Type { get; }
        public abstract Type LanguageType { get; }

        internal abstract object GetWrappedValue(int rowIndex);

        /// <summary>
        /// Renders a row through ParameterProcessing with the given context rather than through
        /// database.Escaping alone.
        /// </summary>
        internal abstract string GetEscapedString(Database database, SqlContext context, int rowIndex);
        internal abstract string GetEscapedString(Database database, int rowIndex);
        /// <summary>
        /// For every concrete column here this gives the same text as the overload above, except
        /// for a null row in NullableBoolMultiValueField, which gets a typed null instead of bare
        /// NULL.
        /// </summary>
        internal abstract string GetEscapedStringWithType(Database database, int rowIndex);

        protected MultiValueField(string name)
        {
            // IsNullOrWhiteSpace rejects null, "" and "   " alike, and all three raise
            // ArgumentNullException even when the argument is a non-null blank string.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            Name = name;
        }
    }

    /// <summary>
    /// Column whose rows are already SQL text; it has no underlying typed values, so the text
    /// itself serves as the value.
    /// </summary>
    internal sealed class RawMultiValueField : MultiValueField
    {
        public override int RowCount => EscapedValues.Count;

        /// <summary>
        /// No DataTypes tag or CLR type can be inferred from raw text, hence Unknown and object.
        /// </summary>
        public override DataTypes Type => DataTypes.Unknown;
        public override Type LanguageType => typeof(object);

        public IReadOnlyList<string> EscapedValues { get; }

        /// <summary>
        /// The boxed value is the escaped text, not a parsed value.
        /// </summary>
        internal override object GetWrappedValue(int rowIndex) => EscapedValues[rowIndex];

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // Unlike the two overloads below, this one treats the stored text as a string value
            // and passes it to ConstructString, the same call StringMultiValueField makes.
            return ParameterProcessing.ConstructString(database, context, EscapedValues[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // Returned verbatim with no further escaping, so the text appears in the SQL exactly
            // as the caller supplied it.
            return EscapedValues[rowIndex];
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            // Raw text carries no type, so there is nothing to add and the result matches the
            // plain overload.
            return EscapedValues[rowIndex];
        }

        public RawMultiValueField(string name, IReadOnlyList<string> escapedValues) : base(name)
        {
            // The list is stored by reference and not checked for null; a null list makes RowCount
            // throw NullReferenceException on first use.
            EscapedValues = escapedValues;
        }
    }

    /// <summary>
    /// Column of bool values; like the other typed columns below it stores a caller-supplied list
    /// and renders each row on demand.
    /// </summary>
    internal sealed class BoolMultiValueField : MultiValueField<bool>
    {
        private readonly IReadOnlyList<bool> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Bool;
        public override Type LanguageType => typeof(bool);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructBool(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // The plain and typed overloads make the same Escape call, because a non-null bool
            // needs no type marker.
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override bool GetValue(int rowIndex) => _values[rowIndex];

        /// <summary>
        /// Keeps the caller's list itself, so later changes to that list show through RowCount and
        /// every render call.
        /// </summary>
        public BoolMultiValueField(string name, IReadOnlyList<bool> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Byte column; rendering follows the same three paths as the bool column with byte-typed
    /// calls.
    /// </summary>
    internal sealed class ByteMultiValueField : MultiValueField<byte>
    {
        private readonly IReadOnlyList<byte> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Byte;
        public override Type LanguageType => typeof(byte);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // Context rendering goes through ConstructByte so the value keeps its byte type on the
            // way to ParameterProcessing.
            return ParameterProcessing.ConstructByte(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override byte GetValue(int rowIndex) => _values[rowIndex];

        public ByteMultiValueField(string name, IReadOnlyList<byte> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Short column; same pattern, with ConstructShort for the context overload.
    /// </summary>
    internal sealed class ShortMultiValueField : MultiValueField<short>
    {
        private readonly IReadOnlyList<short> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Short;
        public override Type LanguageType => typeof(short);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructShort(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override short GetValue(int rowIndex) => _values[rowIndex];

        public ShortMultiValueField(string name, IReadOnlyList<short> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Int column; same pattern, with ConstructInt for the context overload.
    /// </summary>
    internal sealed class IntMultiValueField : MultiValueField<int>
    {
        private readonly IReadOnlyList<int> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Int;
        public override Type LanguageType => typeof(int);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructInt(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override int GetValue(int rowIndex) => _values[rowIndex];

        public IntMultiValueField(string name, IReadOnlyList<int> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Long column; same pattern, with ConstructLong for the context overload.
    /// </summary>
    internal sealed class LongMultiValueField : MultiValueField<long>
    {
        private readonly IReadOnlyList<long> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Long;
        public override Type LanguageType => typeof(long);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructLong(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override long GetValue(int rowIndex) => _values[rowIndex];

        public LongMultiValueField(string name, IReadOnlyList<long> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Float column; the Escape overload used is chosen at compile time from the float element
    /// type.
    /// </summary>
    internal sealed class FloatMultiValueField : MultiValueField<float>
    {
        private readonly IReadOnlyList<float> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Float;
        public override Type LanguageType => typeof(float);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructFloat(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override float GetValue(int rowIndex) => _values[rowIndex];

        public FloatMultiValueField(string name, IReadOnlyList<float> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Double column; same pattern, with ConstructDouble for the context overload.
    /// </summary>
    internal sealed class DoubleMultiValueField : MultiValueField<double>
    {
        private readonly IReadOnlyList<double> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Double;
        public override Type LanguageType => typeof(double);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDouble(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override double GetValue(int rowIndex) => _values[rowIndex];

        public DoubleMultiValueField(string name, IReadOnlyList<double> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Decimal column; same pattern, with ConstructDecimal for the context overload.
    /// </summary>
    internal sealed class DecimalMultiValueField : MultiValueField<decimal>
    {
        private readonly IReadOnlyList<decimal> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Decimal;
        public override Type LanguageType => typeof(decimal);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDecimal(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override decimal GetValue(int rowIndex) => _values[rowIndex];

        public DecimalMultiValueField(string name, IReadOnlyList<decimal> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// String column; elements are not checked for null, so a null entry reaches ConstructString or
    /// Escape unchanged.
    /// </summary>
    internal sealed class StringMultiValueField : MultiValueField<string>
    {
        private readonly IReadOnlyList<string> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.String;
        public override Type LanguageType => typeof(string);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructString(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetValue(int rowIndex) => _values[rowIndex];

        public StringMultiValueField(string name, IReadOnlyList<string> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// One of three columns over DateTime elements; this one tags rows as DataTypes.DateTime and
    /// uses the general Escape and ConstructDateTime.
    /// </summary>
    internal sealed class DateTimeMultiValueField : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<DateTime> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.DateTime;
        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDateTime(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override DateTime GetValue(int rowIndex) => _values[rowIndex];

        public DateTimeMultiValueField(string name, IReadOnlyList<DateTime> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Same element type as the DateTime column, but rows render through EscapeDate and
    /// ConstructDate, so choosing this class rather than DateTimeMultiValueField changes the SQL
    /// produced for identical values.
    /// </summary>
    internal sealed class DateMultiValueField : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<DateTime> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Date;
        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructDate(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // EscapeDate is used here in place of the general Escape that the DateTime column
            // calls.
            return database.Escaping.EscapeDate(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.EscapeDate(_values[rowIndex]);
        }

        internal override DateTime GetValue(int rowIndex) => _values[rowIndex];

        public DateMultiValueField(string name, IReadOnlyList<DateTime> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Third DateTime-backed column; rows are tagged Time and render through EscapeTime and
    /// ConstructTime.
    /// </summary>
    internal sealed class TimeMultiValueField : MultiValueField<DateTime>
    {
        private readonly IReadOnlyList<DateTime> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Time;
        public override Type LanguageType => typeof(DateTime);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructTime(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // EscapeTime is used here in place of the general Escape that the DateTime column
            // calls.
            return database.Escaping.EscapeTime(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.EscapeTime(_values[rowIndex]);
        }

        internal override DateTime GetValue(int rowIndex) => _values[rowIndex];

        public TimeMultiValueField(string name, IReadOnlyList<DateTime> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Guid column; same pattern, with ConstructGuid for the context overload.
    /// </summary>
    internal sealed class GuidMultiValueField : MultiValueField<Guid>
    {
        private readonly IReadOnlyList<Guid> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.Guid;
        public override Type LanguageType => typeof(Guid);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructGuid(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override Guid GetValue(int rowIndex) => _values[rowIndex];

        public GuidMultiValueField(string name, IReadOnlyList<Guid> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Byte-array column; each row is an array reference, so changes to an array after construction
    /// appear in later renders, and null elements are passed through unchecked.
    /// </summary>
    internal sealed class ByteArrayMultiValueField : MultiValueField<byte[]>
    {
        private readonly IReadOnlyList<byte[]> _values;

        public override int RowCount => _values.Count;

        public override DataTypes Type => DataTypes.ByteArray;
        public override Type LanguageType => typeof(byte[]);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructByteArray(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_values[rowIndex]);
        }

        internal override byte[] GetValue(int rowIndex) => _values[rowIndex];

        public ByteArrayMultiValueField(string name, IReadOnlyList<byte[]> values) : base(name)
        {
            _values = values;
        }
    }

    /// <summary>
    /// Nullable bool column; the only column here whose plain and typed context-free renderings
    /// differ.
    /// </summary>
    internal sealed class NullableBoolMultiValueField : MultiValueField<bool?>
    {
        private readonly IReadOnlyList<bool?> _values;

        public override int RowCount => _values.Count;

        /// <summary>
        /// Reports the same DataTypes.Bool as the non-nullable column; only LanguageType, bool?,
        /// marks the nullability.
        /// </summary>
        public override DataTypes Type => DataTypes.Bool;
        public override Type LanguageType => typeof(bool?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            // Null handling for this overload is left entirely to ConstructNullableBool.
            return ParameterProcessing.ConstructNullableBool(database, context, _values[rowIndex]);
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            bool? value = _values[rowIndex];

            // Example: for values {true, null}, row 0 unwraps to true and uses the same Escape as
            // BoolMultiValueField, while row 1 yields the literal text NULL.
            return value == null
                ? "NULL"
                : database.Escaping.Escape(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            bool? value = _values[rowIndex];

            // A null row here asks the escaping layer for a null tagged with DataTypes.Bool
            // instead of bare NULL; non-null rows render as in the plain overload.
            return value == null
                ? database.Escaping.EscapeNullWithType(DataTypes.Bool)
                : database.Escaping.Escape(value.Value);
        }

        internal override bool? GetValue(int rowIndex) => _values[rowIndex];

        /// <summary>
        /// Stores the list by reference without copying, as every other column constructor in this
        /// file does.
        /// </summary>
        public NullableBoolMultiValueField(string name, IReadOnlyList<bool?> values) : base(name)
        {
            _values = values;
        }
    }
}

/*
 * Builds the single conditions that a TermBlock joins into WHERE or ON text. OperatorTerm writes
 * "field operator value", maps the operator through OperExtensions.ToSql and turns a null
 * comparison into IS NULL or IS NOT NULL. RawOperatorTerm and RawTerm take prewritten text,
 * BetweenTerm writes a range and InTerm writes a value list. Each typed subclass only stores its
 * value and hands it to the matching ParameterProcessing method, together with the owner's
 * Database and the SqlContext passed to BuildSql. Nothing is rendered until BuildSql runs, so
 * values become text then, in the order the terms are built.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Maps each comparison operator to its SQL keyword; in this file it is called only from
	/// OperatorTerm.BuildSql, on the path that writes a value.
	/// </summary>
	internal static class OperExtensions
	{
		public static string ToSql(this Oper oper)
		{
			// Ten operators are mapped. Is and IsNot give their bare keywords, so with a non-null
			// value the text reads "field IS value".
			switch (oper)
			{
				case Oper.Equal: return "=";
				case Oper.NotEqual: return "<>";
				case Oper.GreaterThan: return ">";
				case Oper.GreaterThanOrEqual: return ">=";
				case Oper.LessThan: return "<";
				case Oper.LessThanOrEqual: return "<=";
				case Oper.Is: return "IS";
				case Oper.IsNot: return "IS NOT";
				case Oper.Like: return "LIKE";
				case Oper.NotLike: return "NOT LIKE";
				// Any other Oper value, including a cast number with no named member, throws
				// NotSupportedException, with the enum's ToString text as the message.
				default: throw new NotSupportedException(oper.ToString());
			}
		}
	}

	/// <summary>
	/// Условие "поле оператор значение". Значение пишется параметром или литералом
	/// (<see cref="ParameterProcessing"/>); сравнение с NULL пишется как IS NULL / IS NOT NULL.
	/// </summary>
	public abstract class OperatorTerm : Query
	{
		/// <summary>
		/// Owner must be non-null because its Database is taken for the base class. A null or empty
		/// field then throws ArgumentNullException before Field is set.
		/// </summary>
		protected OperatorTerm(Query owner, string field, Oper oper)
			: base((owner ?? throw new ArgumentNullException(nameof(owner))).Database, owner)
		{
			if (string.IsNullOrEmpty(field))
				throw new ArgumentNullException(nameof(field));

			Field = field;
			Oper = oper;
		}

		public string Field { get; }

		public Oper Oper { get; }

		public override string Description => "TERM";

		/// <summary>
		/// Значение является NULL.
		/// </summary>
		protected abstract bool IsNullValue { get; }

		/// <summary>
		/// Текст значения для запроса.
		/// </summary>
		protected abstract string GetValue(SqlContext context);

		/// <summary>
		/// Traces: field "Age", GreaterThanOrEqual and int 18 give "Age &gt;= " plus whatever
		/// ConstructInt returns. Field "Name", Equal and a null string give "Name IS NULL", and
		/// GetValue is never called.
		/// </summary>
		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			builder.Append(Field);
			// Only four operators are rewritten for null: Equal and Is become IS NULL, and
			// NotEqual and IsNot become IS NOT NULL. The early return keeps any value from being
			// written. Every other operator leaves the switch and continues to the general line
			// below.
			if (IsNullValue)
			{
				// = NULL никогда не истинно: сравнение с NULL пишется через IS
				switch (Oper)
				{
					case Oper.Equal:
					case Oper.Is:
						builder.Append(" IS NULL");
						return;
					case Oper.NotEqual:
					case Oper.IsNot:
						builder.Append(" IS NOT NULL");
						return;
				}
			}

			// General path: a space on each side of the operator keyword, then the value text.
			// GetValue is called here once per BuildSql call, with the same context the caller
			// passed in.
			builder.Append(' ').Append(Oper.ToSql()).Append(' ').Append(GetValue(context));
		}
	}

	/// <summary>
	/// Условие из готовых (экранированных) выражений: "выражение1 оператор выражение2".
	/// </summary>
	public sealed class RawOperatorTerm : OperatorTerm
	{
		/// <summary>
		/// Right-hand text, written verbatim; the left-hand text is stored in Field by the base
		/// constructor.
		/// </summary>
		private readonly string _escapedValue;

		/// <summary>
		/// escapedValue1 gets the base field checks, so null or empty throws. escapedValue2 only
		/// has to be non-null, so an empty right side is accepted and written as it is.
		/// </summary>
		public RawOperatorTerm(Query owner, string escapedValue1, Oper oper, string escapedValue2) : base(owner, escapedValue1, oper)
		{
			_escapedValue = escapedValue2 ?? throw new ArgumentNullException(nameof(escapedValue2));
		}

		/// <summary>
		/// Compares against DatabaseValues.Null ignoring case. A right side spelled that way, in
		/// any letter case, sends Equal, Is, NotEqual and IsNot through the IS NULL or IS NOT NULL
		/// path instead of writing "= ...".
		/// </summary>
		protected override bool IsNullValue => string.Equals(_escapedValue, DatabaseValues.Null, StringComparison.OrdinalIgnoreCase);

		protected override string GetValue(SqlContext context) => _escapedValue;
	}

	/// <summary>
	/// Условие, заданное готовым текстом.
	/// </summary>
	public sealed class RawTerm : Query
	{
		/// <summary>
		/// A null owner throws from the base call; a null, empty or whitespace-only term throws
		/// ArgumentNullException.
		/// </summary>
		public RawTerm(Query owner, string term)
			: base((owner ?? throw new ArgumentNullException(nameof(owner))).Database, owner)
		{
			if (string.IsNullOrWhiteSpace(term))
				throw new ArgumentNullException(nameof(term));
			Term = term;
		}

		public string Term { get; }

		public override string Description => "TERM";

		/// <summary>
		/// The text is wrapped in parentheses so that an OR inside it stays grouped when TermBlock
		/// joins it to sibling terms with AND: "a = 1 OR b = 2" is written as "(a = 1 OR b = 2)".
		/// The text is not escaped or checked here.
		/// </summary>
		internal override void BuildSql(StringBuilder builder, SqlContext context) => builder.Append('(').Append(Term).Append(')');
	}

	/// <summary>
	/// Условие "поле BETWEEN начало AND конец".
	/// </summary>
	public abstract class BetweenTerm : Query
	{
		/// <summary>
		/// Unlike OperatorTerm, this rejects only a null field; an empty string is kept and written
		/// at the start of the condition.
		/// </summary>
		protected BetweenTerm(Query owner, string field)
			: base((owner ?? throw new ArgumentNullException(nameof(owner))).Database, owner)
		{
			Field = field ?? throw new ArgumentNullException(nameof(field));
		}

		public string Field { get; }

		public override string Description => "TERM";

		protected abstract string GetBeginValue(SqlContext context);

		protected abstract string GetEndValue(SqlContext context);

		/// <summary>
		/// GetBeginValue is evaluated before GetEndValue, matching their places in the text. For
		/// field "Price" the result is "Price BETWEEN " begin " AND " end, with no surrounding
		/// parentheses.
		/// </summary>
		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			builder.Append(Field).Append(" BETWEEN ").Append(GetBeginValue(context)).Append(" AND ").Append(GetEndValue(context));
		}
	}

	/// <summary>
	/// Условие "поле [NOT] IN (значения)". Пустой список дает ложное условие (с Not - истинное).
	/// </summary>
	public abstract class InTerm : Query
	{
		/// <summary>
		/// Only a null field throws; an empty field passes.
		/// </summary>
		protected InTerm(Query owner, string field)
			: base((owner ?? throw new ArgumentNullException(nameof(owner))).Database, owner)
		{
			Field = field ?? throw new ArgumentNullException(nameof(field));
		}

		public string Field { get; }

		/// <summary>
		/// Switches IN to NOT IN and, for an empty list, switches the constant from false to true.
		/// It is read during BuildSql, so it must be set before then.
		/// </summary>
		public bool Not { get; set; }

		public override string Description => "TERM";

		/// <summary>
		/// Read before any value is built; it decides whether the list form or the constant form is
		/// written.
		/// </summary>
		protected abstract int ValuesCount { get; }

		/// <summary>
		/// Тексты значений для запроса.
		/// </summary>
		protected abstract IEnumerable<string> GetValues(SqlContext context);

		/// <summary>
		/// Example: field "Id" with three values writes "Id IN (v1, v2, v3)", where each vN is the
		/// text GetValues yields for that element. With Not set it writes "Id NOT IN (v1, v2, v3)".
		/// </summary>
		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// Instead of an empty "IN ()" list, a constant condition is written: "1 = 0" matches
			// no row, and "1 = 1" matches every row, which is what NOT IN over nothing means.
			// Field is not written and GetValues is never called.
			if (ValuesCount == 0)
			{
				builder.Append(Not ? "1 = 1" : "1 = 0");
				return;
			}

			builder.Append(Field).Append(Not ? " NOT IN (" : " IN (");
			// The first flag puts ", " between values but not before the first one. The loop
			// drives the lazy GetValues sequence, so each value is built only as it is appended.
			bool first = true;
			foreach (var value in GetValues(context))
			{
				if (!first)
					builder.Append(", ");
				first = false;
				builder.Append(value);
			}
			builder.Append(')');
		}
	}

	/// <summary>
	/// A non-nullable value type never takes the IS NULL path, so every operator, Is included, goes
	/// through ToSql and writes the text ConstructBool returns.
	/// </summary>
	public sealed class OperatorTermBool : OperatorTerm
	{
		public OperatorTermBool(Query owner, string field, Oper oper, bool value) : base(owner, field, oper)
		{
			Value = value;
		}

		public bool Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructBool(Database, context, Value);
	}

	/// <summary>
	/// A null value with Equal, Is, NotEqual or IsNot is written as IS NULL or IS NOT NULL. With a
	/// value present, the term is written the same way as OperatorTermBool.
	/// </summary>
	public sealed class OperatorTermNullableBool : OperatorTerm
	{
		public OperatorTermNullableBool(Query owner, string field, Oper oper, bool? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public bool? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		/// <summary>
		/// Value.Value is read only when BuildSql takes the general path.
		/// </summary>
		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructBool(Database, context, Value.Value);
	}

	public sealed class OperatorTermByte : OperatorTerm
	{
		public OperatorTermByte(Query owner, string field, Oper oper, byte value) : base(owner, field, oper)
		{
			Value = value;
		}

		public byte Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructByte(Database, context, Value);
	}

	public sealed class OperatorTermNullableByte : OperatorTerm
	{
		public OperatorTermNullableByte(Query owner, string field, Oper oper, byte? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public byte? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructByte(Database, context, Value.Value);
	}

	public sealed class OperatorTermShort : OperatorTerm
	{
		public OperatorTermShort(Query owner, string field, Oper oper, short value) : base(owner, field, oper)
		{
			Value = value;
		}

		public short Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructShort(Database, context, Value);
	}

	public sealed class OperatorTermNullableShort : OperatorTerm
	{
		public OperatorTermNullableShort(Query owner, string field, Oper oper, short? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public short? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructShort(Database, context, Value.Value);
	}

	/// <summary>
	/// Same pattern as the other fixed-type terms: field "Id", Equal and 5 write "Id = " followed
	/// by ConstructInt's text for 5.
	/// </summary>
	public sealed class OperatorTermInt : OperatorTerm
	{
		public OperatorTermInt(Query owner, string field, Oper oper, int value) : base(owner, field, oper)
		{
			Value = value;
		}

		public int Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructInt(Database, context, Value);
	}

	public sealed class OperatorTermNullableInt : OperatorTerm
	{
		public OperatorTermNullableInt(Query owner, string field, Oper oper, int? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public int? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructInt(Database, context, Value.Value);
	}

	public sealed class OperatorTermLong : OperatorTerm
	{
		public OperatorTermLong(Query owner, string field, Oper oper, long value) : base(owner, field, oper)
		{
			Value = value;
		}

		public long Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructLong(Database, context, Value);
	}

	public sealed class OperatorTermNullableLong : OperatorTerm
	{
		public OperatorTermNullableLong(Query owner, string field, Oper oper, long? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public long? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructLong(Database, context, Value.Value);
	}

	/// <summary>
	/// The value is handed over as a float; how it becomes text is up to ConstructFloat.
	/// </summary>
	public sealed class OperatorTermFloat : OperatorTerm
	{
		public OperatorTermFloat(Query owner, string field, Oper oper, float value) : base(owner, field, oper)
		{
			Value = value;
		}

		public float Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructFloat(Database, context, Value);
	}

	public sealed class OperatorTermNullableFloat : OperatorTerm
	{
		public OperatorTermNullableFloat(Query owner, string field, Oper oper, float? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public float? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructFloat(Database, context, Value.Value);
	}

	public sealed class OperatorTermDouble : OperatorTerm
	{
		public OperatorTermDouble(Query owner, string field, Oper oper, double value) : base(owner, field, oper)
		{
			Value = value;
		}

		public double Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructDouble(Database, context, Value);
	}

	public sealed class OperatorTermNullableDouble : OperatorTerm
	{
		public OperatorTermNullableDouble(Query owner, string field, Oper oper, double? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public double? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructDouble(Database, context, Value.Value);
	}

	/// <summary>
	/// The nullable and non-nullable decimal terms differ only in IsNullValue; both pass the same
	/// decimal to ConstructDecimal.
	/// </summary>
	public sealed class OperatorTermDecimal : OperatorTerm
	{
		public OperatorTermDecimal(Query owner, string field, Oper oper, decimal value) : base(owner, field, oper)
		{
			Value = value;
		}

		public decimal Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructDecimal(Database, context, Value);
	}

	public sealed class OperatorTermNullableDecimal : OperatorTerm
	{
		public OperatorTermNullableDecimal(Query owner, string field, Oper oper, decimal? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public decimal? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructDecimal(Database, context, Value.Value);
	}

	/// <summary>
	/// DateTime is a value type here, so the null path is never taken; what precision or format
	/// reaches the text is up to ConstructDateTime.
	/// </summary>
	public sealed class OperatorTermDateTime : OperatorTerm
	{
		public OperatorTermDateTime(Query owner, string field, Oper oper, DateTime value) : base(owner, field, oper)
		{
			Value = value;
		}

		public DateTime Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructDateTime(Database, context, Value);
	}

	public sealed class OperatorTermNullableDateTime : OperatorTerm
	{
		public OperatorTermNullableDateTime(Query owner, string field, Oper oper, DateTime? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public DateTime? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructDateTime(Database, context, Value.Value);
	}

	public sealed class OperatorTermGuid : OperatorTerm
	{
		public OperatorTermGuid(Query owner, string field, Oper oper, Guid value) : base(owner, field, oper)
		{
			Value = value;
		}

		public Guid Value { get; }

		protected override bool IsNullValue => false;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructGuid(Database, context, Value);
	}

	public sealed class OperatorTermNullableGuid : OperatorTerm
	{
		public OperatorTermNullableGuid(Query owner, string field, Oper oper, Guid? value) : base(owner, field, oper)
		{
			Value = value;
		}

		public Guid? Value { get; }

		protected override bool IsNullValue => !Value.HasValue;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructGuid(Database, context, Value.Value);
	}

	/// <summary>
	/// Only a null reference counts as null. An empty string takes the general path and is passed
	/// to ConstructString, so Equal with "" compares against an empty value instead of writing IS
	/// NULL.
	/// </summary>
	public sealed class OperatorTermString : OperatorTerm
	{
		public OperatorTermString(Query owner, string field, Oper oper, string value) : base(owner, field, oper)
		{
			Value = value;
		}

		public string Value { get; }

		protected override bool IsNullValue => Value == null;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructString(Database, context, Value);
	}

	/// <summary>
	/// A null array gives IS NULL or IS NOT NULL for the four null-aware operators. A zero-length
	/// array is not null, so it goes to ConstructByteArray.
	/// </summary>
	public sealed class OperatorTermByteArray : OperatorTerm
	{
		public OperatorTermByteArray(Query owner, string field, Oper oper, byte[] value) : base(owner, field, oper)
		{
			Value = value;
		}

		public byte[] Value { get; }

		protected override bool IsNullValue => Value == null;

		protected override string GetValue(SqlContext context) => ParameterProcessing.ConstructByteArray(Database, context, Value);
	}

	/// <summary>
	/// IN list over an IReadOnlyList. Values are written in list order, and a duplicate is written
	/// as many times as it occurs.
	/// </summary>
	public sealed class InTermBool : InTerm
	{
		/// <summary>
		/// Kept by reference, not copied, so elements added or changed before BuildSql runs appear
		/// in the text, and Count is read at build time.
		/// </summary>
		private readonly IReadOnlyList<bool> _values;

		public InTermBool(Query owner, string field, IReadOnlyList<bool> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		/// <summary>
		/// An iterator: ConstructBool runs for each element only while InTerm.BuildSql enumerates
		/// it, once per build.
		/// </summary>
		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructBool(Database, context, value);
		}
	}

	/// <summary>
	/// Gives the same output as InTermBool but accepts the wider IReadOnlyCollection, whose Count
	/// and enumeration order give the size and order of the list.
	/// </summary>
	public sealed class ReadOnlyCollectionInTermBool : InTerm
	{
		private readonly IReadOnlyCollection<bool> _values;

		public ReadOnlyCollectionInTermBool(Query owner, string field, IReadOnlyCollection<bool> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructBool(Database, context, value);
		}
	}

	public sealed class InTermByte : InTerm
	{
		private readonly IReadOnlyList<byte> _values;

		public InTermByte(Query owner, string field, IReadOnlyList<byte> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructByte(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermByte : InTerm
	{
		private readonly IReadOnlyCollection<byte> _values;

		public ReadOnlyCollectionInTermByte(Query owner, string field, IReadOnlyCollection<byte> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructByte(Database, context, value);
		}
	}

	public sealed class InTermShort : InTerm
	{
		private readonly IReadOnlyList<short> _values;

		public InTermShort(Query owner, string field, IReadOnlyList<short> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructShort(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermShort : InTerm
	{
		private readonly IReadOnlyCollection<short> _values;

		public ReadOnlyCollectionInTermShort(Query owner, string field, IReadOnlyCollection<short> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructShort(Database, context, value);
		}
	}

	/// <summary>
	/// Example: values 1, 2 and 3 on field "Id" write "Id IN (", then three ConstructInt texts
	/// separated by ", ", then a closing parenthesis.
	/// </summary>
	public sealed class InTermInt : InTerm
	{
		private readonly IReadOnlyList<int> _values;

		public InTermInt(Query owner, string field, IReadOnlyList<int> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructInt(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermInt : InTerm
	{
		private readonly IReadOnlyCollection<int> _values;

		public ReadOnlyCollectionInTermInt(Query owner, string field, IReadOnlyCollection<int> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructInt(Database, context, value);
		}
	}

	public sealed class InTermLong : InTerm
	{
		private readonly IReadOnlyList<long> _values;

		public InTermLong(Query owner, string field, IReadOnlyList<long> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructLong(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermLong : InTerm
	{
		private readonly IReadOnlyCollection<long> _values;

		public ReadOnlyCollectionInTermLong(Query owner, string field, IReadOnlyCollection<long> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructLong(Database, context, value);
		}
	}

	public sealed class InTermFloat : InTerm
	{
		private readonly IReadOnlyList<float> _values;

		public InTermFloat(Query owner, string field, IReadOnlyList<float> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructFloat(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermFloat : InTerm
	{
		private readonly IReadOnlyCollection<float> _values;

		public ReadOnlyCollectionInTermFloat(Query owner, string field, IReadOnlyCollection<float> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructFloat(Database, context, value);
		}
	}

	public sealed class InTermDouble : InTerm
	{
		private readonly IReadOnlyList<double> _values;

		public InTermDouble(Query owner, string field, IReadOnlyList<double> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructDouble(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermDouble : InTerm
	{
		private readonly IReadOnlyCollection<double> _values;

		public ReadOnlyCollectionInTermDouble(Query owner, string field, IReadOnlyCollection<double> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructDouble(Database, context, value);
		}
	}

	public sealed class InTermDecimal : InTerm
	{
		private readonly IReadOnlyList<decimal> _values;

		public InTermDecimal(Query owner, string field, IReadOnlyList<decimal> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructDecimal(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermDecimal : InTerm
	{
		private readonly IReadOnlyCollection<decimal> _values;

		public ReadOnlyCollectionInTermDecimal(Query owner, string field, IReadOnlyCollection<decimal> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructDecimal(Database, context, value);
		}
	}

	/// <summary>
	/// Each DateTime in the list goes through ConstructDateTime one at a time, the same way a
	/// single OperatorTermDateTime value would.
	/// </summary>
	public sealed class InTermDateTime : InTerm
	{
		private readonly IReadOnlyList<DateTime> _values;

		public InTermDateTime(Query owner, string field, IReadOnlyList<DateTime> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructDateTime(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermDateTime : InTerm
	{
		private readonly IReadOnlyCollection<DateTime> _values;

		public ReadOnlyCollectionInTermDateTime(Query owner, string field, IReadOnlyCollection<DateTime> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructDateTime(Database, context, value);
		}
	}

	public sealed class InTermGuid : InTerm
	{
		private readonly IReadOnlyList<Guid> _values;

		public InTermGuid(Query owner, string field, IReadOnlyList<Guid> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructGuid(Database, context, value);
		}
	}

	public sealed class ReadOnlyCollectionInTermGuid : InTerm
	{
		private readonly IReadOnlyCollection<Guid> _values;

		public ReadOnlyCollectionInTermGuid(Query owner, string field, IReadOnlyCollection<Guid> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructGuid(Database, context, value);
		}
	}

	/// <summary>
	/// Elements are not checked for null. A null string is passed to ConstructString like any other
	/// element, and no IS NULL is produced inside the list.
	/// </summary>
	public sealed class InTermString : InTerm
	{
		private readonly IReadOnlyList<string> _values;

		public InTermString(Query owner, string field, IReadOnlyList<string> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructString(Database, context, value);
		}
	}

	/// <summary>
	/// Collection form of InTermString; the same null and order rules apply.
	/// </summary>
	public sealed class ReadOnlyCollectionInTermString : InTerm
	{
		private readonly IReadOnlyCollection<string> _values;

		public ReadOnlyCollectionInTermString(Query owner, string field, IReadOnlyCollection<string> values) : base(owner, field)
		{
			_values = values ?? throw new ArgumentNullException(nameof(values));
		}

		protected override int ValuesCount => _values.Count;

		protected override IEnumerable<string> GetValues(SqlContext context)
		{
			// Each element is built here in the collection's enumeration order. An empty
			// collection never reaches this loop, because BuildSql checks ValuesCount first.
			foreach (var value in _values)
				yield return ParameterProcessing.ConstructString(Database, context, value);
		}
	}
}

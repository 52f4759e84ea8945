/*
 * Turns a column name and a list of values into a typed multi-value field object and attaches it
 * to a DML query through AddFieldCore. Each method first maps the name through
 * query.Database.Naming.GetName, builds one field object for the element type and returns the same
 * query typed as TQuery so calls can be chained. The first class covers callers who only hold an
 * IReadOnlyList<object> and picks the field type by testing the runtime list type, and it also
 * covers raw, already-escaped strings. The second class offers one overload per element type, so
 * the field type is fixed at compile time, and it adds Date and Time variants for DateTime lists
 * that the runtime dispatch never produces.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
    /// <summary>
    /// Holds the entry points whose field type is decided at run time (AddField with object lists)
    /// or needs no conversion at all (AddRawField), plus the shared CreateField dispatcher.
    /// </summary>
    public static class MultiValueFieldsFluentApi
    {
        /// <summary>
        /// Because IReadOnlyList&lt;T&gt; is covariant only over reference types, a string[] or
        /// List&lt;string&gt; converts to this parameter, but a List&lt;int&gt; does not.
        /// Value-type lists reach this overload only as objects that also implement
        /// IReadOnlyList&lt;object&gt;.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<object> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            // The mapped name is computed before CreateField runs, so GetName is called even when
            // CreateField then throws for a null or unsupported list. AddFieldCore is reached only
            // when a field was built.
            query.AddFieldCore(CreateField(query.Database.Naming.GetName(name), values));
            // Returning the argument rather than a base-typed query lets a chain such as
            // query.AddField(...).AddField(...) keep the caller's concrete TQuery.
            return query;
        }

        /// <summary>
        /// Same as the string-name overload, except the column name comes from the Enum overload of
        /// GetName.
        /// </summary>
        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<object> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            // The enum value goes to GetName unchanged; this method reads no member name and no
            // underlying number itself.
            query.AddFieldCore(CreateField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Takes strings that are used as given. The method escapes, quotes or converts nothing
        /// before handing them to RawMultiValueField.
        /// </summary>
        public static TQuery AddRawField<TQuery>(this TQuery query, string name, IReadOnlyList<string> escapedValues)
            where TQuery : MultiValueFieldsDMLQuery
        {
            // Values are not checked for null here, unlike CreateField. Any null handling is left
            // to RawMultiValueField.
            query.AddFieldCore(new RawMultiValueField(query.Database.Naming.GetName(name), escapedValues));
            return query;
        }

        /// <summary>
        /// Enum-named counterpart of the raw overload above. The column name again comes from the
        /// Enum overload of GetName.
        /// </summary>
        public static TQuery AddRawField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<string> escapedValues)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            // The escaped values and the mapped name go to RawMultiValueField in the same way as
            // the string-name raw overload.
            query.AddFieldCore(new RawMultiValueField(query.Database.Naming.GetName(name), escapedValues));
            return query;
        }

        /// <summary>
        /// Picks the field class by testing the runtime object against each list interface in turn
        /// and returning on the first match. If one object implements several of these interfaces,
        /// the earliest check wins. Reordering the checks therefore changes which field some lists
        /// become.
        /// </summary>
        private static MultiValueField CreateField(string name, IReadOnlyList<object> values)
        {
            // A null list is rejected explicitly. Without this check, the type tests below would
            // all fail on null and the final throw would dereference it.
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            // Non-nullable value types come first, then string, DateTime, Guid and byte[], and the
            // nullable forms last. A list implementing both IReadOnlyList<int> and
            // IReadOnlyList<int?> would thus become an IntMultiValueField.
            if (values is IReadOnlyList<bool> bools)
                return new BoolMultiValueField(name, bools);

            if (values is IReadOnlyList<byte> bytes)
                return new ByteMultiValueField(name, bytes);

            if (values is IReadOnlyList<short> shorts)
                return new ShortMultiValueField(name, shorts);

            if (values is IReadOnlyList<int> ints)
                return new IntMultiValueField(name, ints);

            if (values is IReadOnlyList<long> longs)
                return new LongMultiValueField(name, longs);

            if (values is IReadOnlyList<float> floats)
                return new FloatMultiValueField(name, floats);

            if (values is IReadOnlyList<double> doubles)
                return new DoubleMultiValueField(name, doubles);

            if (values is IReadOnlyList<decimal> decimals)
                return new DecimalMultiValueField(name, decimals);

            // This is the branch that string[] and List<string> arrive at through covariance. A
            // List<object> whose items happen to be strings does not match, because the test looks
            // at the list type and not at its elements.
            if (values is IReadOnlyList<string> strings)
                return new StringMultiValueField(name, strings);

            // A DateTime list always becomes DateTimeMultiValueField here. The date-only and
            // time-only fields exist only through the typed AddFieldDate and AddFieldTime methods.
            if (values is IReadOnlyList<DateTime> dateTimes)
                return new DateTimeMultiValueField(name, dateTimes);

            if (values is IReadOnlyList<Guid> guids)
                return new GuidMultiValueField(name, guids);

            // byte[][] and List<byte[]> match here through covariance, since byte[] is a reference
            // type. Each element stays a separate array value.
            if (values is IReadOnlyList<byte[]> byteArrays)
                return new ByteArrayMultiValueField(name, byteArrays);

            // Nullable lists are tested only after every non-nullable check has failed.
            if (values is IReadOnlyList<bool?> nullableBools)
                return new NullableBoolMultiValueField(name, nullableBools);

            if (values is IReadOnlyList<byte?> nullableBytes)
                return new NullableByteMultiValueField(name, nullableBytes);

            if (values is IReadOnlyList<short?> nullableShorts)
                return new NullableShortMultiValueField(name, nullableShorts);

            if (values is IReadOnlyList<int?> nullableInts)
                return new NullableIntMultiValueField(name, nullableInts);

            if (values is IReadOnlyList<long?> nullableLongs)
                return new NullableLongMultiValueField(name, nullableLongs);

            if (values is IReadOnlyList<float?> nullableFloats)
                return new NullableFloatMultiValueField(name, nullableFloats);

            if (values is IReadOnlyList<double?> nullableDoubles)
                return new NullableDoubleMultiValueField(name, nullableDoubles);

            if (values is IReadOnlyList<decimal?> nullableDecimals)
                return new NullableDecimalMultiValueField(name, nullableDecimals);

            if (values is IReadOnlyList<DateTime?> nullableDateTimes)
                return new NullableDateTimeMultiValueField(name, nullableDateTimes);

            if (values is IReadOnlyList<Guid?> nullableGuids)
                return new NullableGuidMultiValueField(name, nullableGuids);

            // The message is the full runtime type name. For example, new List<object> { "a" }
            // passes none of the checks and throws with the full name of List<object>, not with
            // the element type.
            throw new NotSupportedException(values.GetType().FullName);
        }
    }

    /// <summary>
    /// Overloads whose field class is chosen by the compiler from the static element type, with no
    /// run-time tests. Each type has a string-name and an enum-name form that differ only in which
    /// GetName overload maps the column name.
    /// </summary>
    public static class TMultiValueFieldsFluentApi
    {
        /// <summary>
        /// Overload resolution picks this method for a List&lt;bool&gt; or bool[] argument. The
        /// value-type lists in this class have no conversion to IReadOnlyList&lt;object&gt;, so
        /// they cannot bind to the runtime-dispatch overload.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<bool> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new BoolMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Enum-named form: the generic TEnum is inferred from the argument, so callers write only
        /// query.AddField(MyEnum.Member, values).
        /// </summary>
        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<bool> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new BoolMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// bool? lists get their own overload because IReadOnlyList&lt;bool&gt; and
        /// IReadOnlyList&lt;bool?&gt; are unrelated types. A List&lt;bool?&gt; never binds to the
        /// bool overload above.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<bool?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableBoolMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<bool?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableBoolMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// IReadOnlyList&lt;byte&gt; is a list of single bytes, each a separate value. A list of
        /// byte arrays goes to the byte[] overload at the end of this class instead.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<byte> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new ByteMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<byte> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new ByteMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Nullable byte counterpart; the field is a NullableByteMultiValueField rather than a
        /// ByteMultiValueField.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<byte?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableByteMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<byte?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableByteMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Short, int and long each map to their own field class. The element type is never
        /// widened, so a List&lt;short&gt; stays a ShortMultiValueField.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<short> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new ShortMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<short> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new ShortMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<short?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableShortMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<short?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableShortMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// A List&lt;int&gt; binds here by exact match. A List&lt;short&gt; cannot convert to
        /// IReadOnlyList&lt;int&gt;, so it never lands on this overload.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<int> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new IntMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<int> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new IntMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<int?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableIntMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<int?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableIntMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Long overloads follow the same pattern, with nullable forms directly after.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<long> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new LongMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<long> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new LongMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<long?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableLongMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<long?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableLongMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Float, double and decimal are kept as separate field classes; values are handed over in
        /// their own type without conversion here.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<float> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new FloatMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<float> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new FloatMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<float?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableFloatMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<float?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableFloatMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Double counterpart. A float list cannot convert to IReadOnlyList&lt;double&gt;, so it
        /// keeps its float overload.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<double> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new DoubleMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<double> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new DoubleMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<double?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDoubleMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<double?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableDoubleMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Decimal counterpart, with nullable forms next.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<decimal> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new DecimalMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<decimal> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new DecimalMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<decimal?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDecimalMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<decimal?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableDecimalMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// A string[] argument fits both this overload and the IReadOnlyList&lt;object&gt; one in
        /// the other class. C# prefers this one because IReadOnlyList&lt;string&gt; converts to
        /// IReadOnlyList&lt;object&gt; and not the reverse. Both end up as StringMultiValueField.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<string> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new StringMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<string> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new StringMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// AddField, AddFieldDate and AddFieldTime all take IReadOnlyList&lt;DateTime&gt;. Their
        /// different names are what let the caller choose DateTimeMultiValueField,
        /// DateMultiValueField or TimeMultiValueField, since overloads cannot differ by intent
        /// alone.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<DateTime> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new DateTimeMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<DateTime> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new DateTimeMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Builds a DateMultiValueField from the same DateTime list. This method does nothing to
        /// the values; the choice of field class is the only difference from AddField.
        /// </summary>
        public static TQuery AddFieldDate<TQuery>(this TQuery query, string name, IReadOnlyList<DateTime> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new DateMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddFieldDate<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<DateTime> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new DateMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Builds a TimeMultiValueField; as with AddFieldDate, only the field class differs.
        /// </summary>
        public static TQuery AddFieldTime<TQuery>(this TQuery query, string name, IReadOnlyList<DateTime> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new TimeMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddFieldTime<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<DateTime> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new TimeMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Nullable DateTime lists have the same three-way split, mapping to
        /// NullableDateTimeMultiValueField here.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<DateTime?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDateTimeMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<DateTime?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableDateTimeMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Nullable date variant, the counterpart of AddFieldDate for DateTime? lists.
        /// </summary>
        public static TQuery AddFieldDate<TQuery>(this TQuery query, string name, IReadOnlyList<DateTime?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDateMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddFieldDate<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<DateTime?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableDateMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Nullable time variant, the counterpart of AddFieldTime for DateTime? lists.
        /// </summary>
        public static TQuery AddFieldTime<TQuery>(this TQuery query, string name, IReadOnlyList<DateTime?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableTimeMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddFieldTime<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<DateTime?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableTimeMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Guid and Guid? overloads follow the same pattern; the runtime dispatcher builds these
        /// same two field classes for such lists.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<Guid> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new GuidMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<Guid> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new GuidMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<Guid?> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableGuidMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<Guid?> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableGuidMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Each byte[] in the list is one value. A byte[][] also converts to
        /// IReadOnlyList&lt;object&gt;, but this overload is preferred as the more specific
        /// conversion.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, IReadOnlyList<byte[]> values)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new ByteArrayMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }

        /// <summary>
        /// Enum-named byte-array form; the final member of the typed set, matching the byte[]
        /// branch of CreateField.
        /// </summary>
        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, IReadOnlyList<byte[]> values)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new ByteArrayMultiValueField(query.Database.Naming.GetName(name), values));
            return query;
        }
    }
}

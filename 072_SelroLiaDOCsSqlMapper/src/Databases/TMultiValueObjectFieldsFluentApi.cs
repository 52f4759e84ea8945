/*
 * Registers fields on a multi-value DML query, each field's values being drawn from a list of
 * objects through a selector delegate. Every method follows the same path: the column name, given
 * as a string or as an enum value, is resolved through query.Database.Naming.GetName. A typed
 * field object is then built from that name, the list and the selector, and is handed to
 * query.AddFieldCore. The same query instance comes back, so calls chain. The return type of the
 * selector picks the overload and thus the field class. DateTime and DateTime? selectors also get
 * date-only and time-only variants under separate method names.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
    /// <summary>
    /// Each value type has two methods that differ only in how the name is given: a string, or a
    /// member of any enum type.
    /// </summary>
    public static class TMultiValueObjectFieldsFluentApi
    {
        /// <summary>
        /// Registers a bool field. The name is passed through the database's naming rules, so the
        /// field receives whatever GetName returns rather than the raw argument. objects and
        /// getValue go to the field constructor unchanged. This method neither reads the list nor
        /// calls the selector, and it adds no null checks of its own.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, bool> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            // The field is added to the query before the method returns. Calling AddField twice
            // with the same name reaches AddFieldCore twice, and any handling of the duplicate is
            // left to AddFieldCore.
            query.AddFieldCore(new BoolMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            // The query is returned as TQuery rather than as MultiValueFieldsDMLQuery. This keeps
            // the caller's derived type, so a chain like q.AddField(...).AddField(...) can still
            // reach members that only the derived query declares.
            return query;
        }

        /// <summary>
        /// Same as the string overload, but the name is an enum member. The TEnum : Enum constraint
        /// admits any enum type, and the value is handed to Naming.GetName as is rather than being
        /// turned into a string here.
        /// </summary>
        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, bool> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            // Which GetName overload runs is fixed at compile time from the argument type; the
            // field class built is the same as in the string overload.
            query.AddFieldCore(new BoolMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable bool counterpart. Func&lt;T, bool&gt; and Func&lt;T, bool?&gt; are different
        /// delegate types, so a selector such as o =&gt; o.IsActive, where IsActive is bool?, binds
        /// here. A selector returning plain bool binds to the bool overload and gets a different
        /// field class.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, bool?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableBoolMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, bool?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableBoolMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Single-byte field. It is unrelated to the byte[] overload at the end of the class, which
        /// builds a binary field instead.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, byte> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new ByteMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, byte> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new ByteMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// A selector whose declared return type is byte? lands here, even if it never actually
        /// returns null.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, byte?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableByteMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, byte?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableByteMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Each numeric width has its own field class, so the selector's declared return type
        /// decides which one is built, not the size of its values. For example, o =&gt; o.Count
        /// with Count declared as short gives ShortMultiValueObjectField even when every count
        /// would fit in a byte.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, short> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new ShortMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, short> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new ShortMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable short; choosing it over the short overload depends only on the selector
        /// returning short?.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, short?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableShortMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, short?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableShortMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Int field. A lambda whose body yields an int, such as o =&gt; o.Id with Id declared int,
        /// matches this delegate type exactly, so this overload wins over the long one.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, int> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new IntMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, int> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new IntMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable int; a selector like o =&gt; o.ParentId, with ParentId declared int?, binds
        /// here.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, int?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableIntMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, int?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableIntMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Long field. To store an int property through this overload, the selector must yield a
        /// long, e.g. o =&gt; (long)o.Id; otherwise the int overload is chosen.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, long> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new LongMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, long> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new LongMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable long counterpart of the method above.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, long?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableLongMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, long?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableLongMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// A float selector builds FloatMultiValueObjectField and a double selector builds
        /// DoubleMultiValueObjectField. To get the double field from a float property, the selector
        /// must cast, e.g. o =&gt; (double)o.Ratio.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, float> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new FloatMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, float> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new FloatMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable float; it is picked only when the selector's return type is float?.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, float?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableFloatMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, float?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableFloatMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Double field; a double-valued selector cannot bind to the float overload because double
        /// does not convert implicitly to float.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, double> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new DoubleMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, double> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new DoubleMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable double counterpart.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, double?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDoubleMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, double?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableDoubleMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Decimal field. A selector returning a double property does not reach this overload,
        /// because there is no implicit conversion from double to decimal.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, decimal> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new DecimalMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, decimal> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new DecimalMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable decimal counterpart.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, decimal?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDecimalMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, decimal?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableDecimalMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// String field. There is no separate nullable pair, because string is a reference type; a
        /// selector that may return null still binds to this overload.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, string> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new StringMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, string> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new StringMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Full date-and-time field. C# cannot declare three overloads with identical parameter
        /// lists. The date-only and time-only variants therefore take the same Func&lt;T,
        /// DateTime&gt; under the names AddFieldDate and AddFieldTime.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, DateTime> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new DateTimeMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new DateTimeMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Takes the same inputs as the DateTime AddField but builds DateMultiValueObjectField.
        /// Because the selector type is identical, the method name alone chooses between the three
        /// DateTime fields.
        /// </summary>
        public static TQuery AddFieldDate<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, DateTime> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new DateMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddFieldDate<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new DateMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Builds TimeMultiValueObjectField from the same DateTime selector; only the method name
        /// separates it from AddField and AddFieldDate.
        /// </summary>
        public static TQuery AddFieldTime<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, DateTime> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new TimeMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddFieldTime<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new TimeMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable DateTime field. A selector returning DateTime? cannot bind to the DateTime
        /// overloads, since DateTime? does not convert implicitly to DateTime.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDateTimeMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableDateTimeMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Date-only counterpart for DateTime? selectors, mirroring the non-nullable AddFieldDate.
        /// </summary>
        public static TQuery AddFieldDate<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDateMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddFieldDate<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableDateMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Time-only counterpart for DateTime? selectors, mirroring the non-nullable AddFieldTime.
        /// </summary>
        public static TQuery AddFieldTime<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableTimeMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddFieldTime<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, DateTime?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableTimeMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Guid field; a selector returning Guid binds here.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, Guid> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new GuidMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Guid> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new GuidMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Nullable Guid; a selector declared to return Guid? binds here.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, Guid?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableGuidMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, Guid?> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            query.AddFieldCore(new NullableGuidMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Binary field. A byte[] selector binds here because byte[] and byte are unrelated types.
        /// No nullable variant exists, since arrays are reference types.
        /// </summary>
        public static TQuery AddField<TQuery, T>(this TQuery query, string name, IReadOnlyList<T> objects, Func<T, byte[]> getValue)
            where TQuery : MultiValueFieldsDMLQuery
        {
            query.AddFieldCore(new ByteArrayMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }

        /// <summary>
        /// Enum-named binary overload, built the same way as the string-named one above.
        /// </summary>
        public static TQuery AddField<TQuery, TEnum, T>(this TQuery query, TEnum name, IReadOnlyList<T> objects, Func<T, byte[]> getValue)
            where TQuery : MultiValueFieldsDMLQuery
            where TEnum : Enum
        {
            // As in every method of this class, the field is registered through AddFieldCore
            // before the query is returned for further chaining.
            query.AddFieldCore(new ByteArrayMultiValueObjectField<T>(query.Database.Naming.GetName(name), objects, getValue));
            return query;
        }
    }
}

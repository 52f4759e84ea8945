/*
 * Typed extension methods that add one named value to a field-list query. Each method turns the
 * name, given as a string or an enum member, into a column name through the query's database
 * naming service. It then wraps the value in the field class that matches its static C# type,
 * passes it to AddFieldCore and returns the query for chaining. Overloads are picked at compile
 * time, so the argument's declared type decides the field class, and nullable value types get
 * their own Nullable field classes. Date-only and time-only fields use separately named methods.
 */
using System;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
    public static class TValueFieldsFluentApi
    {
        #region bool

        /// <summary>
        /// Non-nullable variant: a plain bool is stored in BoolValueField, while a bool? argument
        /// does not bind here and goes to the nullable overload below.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, bool value)
            where TQuery : ValueFieldsDMLQuery
        {
            // query.Database.Naming is read again on each call, so the name mapping used is the
            // one on the query's database at the moment the field is added.
            query.AddFieldCore(new BoolValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// Enum-keyed twin of the string overload: the enum member is passed to the naming
        /// service's enum overload to produce the column name, and the value is handled exactly as
        /// in the string-keyed version.
        /// </summary>
        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, bool value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new BoolValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// A bool? holding null is still wrapped, in NullableBoolValueField, so the field keeps its
        /// declared kind, unlike the object-typed AddField, where null becomes NullValueField.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, bool? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableBoolValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, bool? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableBoolValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region byte

        /// <summary>
        /// Byte overloads bind only when the argument is already typed byte: a literal such as 7 is
        /// an int and picks the int overload, so pass (byte)7 or a byte variable to get
        /// ByteValueField.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, byte value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new ByteValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, byte value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new ByteValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, byte? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableByteValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, byte? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableByteValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region short

        /// <summary>
        /// The same rule holds for short: a short variable lands here, while an unsuffixed integer
        /// literal binds to int; a short? argument holding a value still uses the nullable overload
        /// and NullableShortValueField.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, short value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new ShortValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, short value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new ShortValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, short? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableShortValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, short? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableShortValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region int

        /// <summary>
        /// An unsuffixed integer literal that fits in int, for example 42, binds here and becomes
        /// IntValueField; a literal such as 5000000000 is typed long and goes to the long overload.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, int value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new IntValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, int value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new IntValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, int? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableIntValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, int? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableIntValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region long

        /// <summary>
        /// A long argument stays long here; an int argument also converts implicitly to long, but
        /// the int overload is an exact match and wins, so an int never reaches this one.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, long value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new LongValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, long value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new LongValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, long? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableLongValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, long? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableLongValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region float

        /// <summary>
        /// Only float-typed arguments, such as 1.5f, reach FloatValueField; an unsuffixed 1.5 is a
        /// double literal and binds to the double overload.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, float value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new FloatValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, float value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new FloatValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, float? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableFloatValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, float? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableFloatValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region double

        /// <summary>
        /// Unsuffixed real literals land here; there is no implicit conversion from double to
        /// decimal, so decimal columns need an m-suffixed or decimal-typed argument.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, double value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new DoubleValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, double value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new DoubleValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, double? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDoubleValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, double? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableDoubleValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region decimal

        /// <summary>
        /// Decimal arguments keep exact base-10 digits, so 0.1m reaches DecimalValueField as
        /// exactly 0.1, while 0.1 passed as a double is the nearest binary fraction.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, decimal value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new DecimalValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, decimal value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new DecimalValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery>(this TQuery query, string name, decimal? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDecimalValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, decimal? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableDecimalValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region string

        /// <summary>
        /// String has no nullable twin because it is a reference type; a null string is passed into
        /// StringValueField as it is, unlike the object overload, which would turn null into
        /// NullValueField.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, string value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new StringValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// With an enum name and a string value, both type arguments are inferred from the call's
        /// arguments, so no type arguments need to be written.
        /// </summary>
        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, string value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new StringValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region DateTime

        /// <summary>
        /// A DateTime here always becomes DateTimeValueField; the date-only and time-only field
        /// classes are reached only through AddFieldDate and AddFieldTime.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, DateTime value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new DateTimeValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, DateTime value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new DateTimeValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// A DateTime? holding null binds here and is still added, wrapped in
        /// NullableDateTimeValueField.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, DateTime? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDateTimeValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, DateTime? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableDateTimeValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region Date & Time

        /// <summary>
        /// Separate method names are needed because another AddField taking the same string and
        /// DateTime parameters would clash with the overload above; the same DateTime value is
        /// wrapped in DateValueField instead.
        /// </summary>
        public static TQuery AddFieldDate<TQuery>(this TQuery query, string name, DateTime value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new DateValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddFieldDate<TQuery, TEnum>(this TQuery query, TEnum name, DateTime value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new DateValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// Nullable date variant: a DateTime? holding null still adds a field, wrapped in
        /// NullableDateValueField.
        /// </summary>
        public static TQuery AddFieldDate<TQuery>(this TQuery query, string name, DateTime? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableDateValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddFieldDate<TQuery, TEnum>(this TQuery query, TEnum name, DateTime? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableDateValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// Time-only counterpart of AddFieldDate: the full DateTime is passed to TimeValueField,
        /// and that class decides which parts of it are used.
        /// </summary>
        public static TQuery AddFieldTime<TQuery>(this TQuery query, string name, DateTime value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new TimeValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddFieldTime<TQuery, TEnum>(this TQuery query, TEnum name, DateTime value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new TimeValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// Nullable time variant: a null DateTime? yields NullableTimeValueField.
        /// </summary>
        public static TQuery AddFieldTime<TQuery>(this TQuery query, string name, DateTime? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableTimeValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddFieldTime<TQuery, TEnum>(this TQuery query, TEnum name, DateTime? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableTimeValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region Guid

        /// <summary>
        /// Guid is a struct, so this overload cannot receive null; a Guid? argument goes to the
        /// nullable overload below.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, Guid value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new GuidValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, Guid value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new GuidValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// A Guid? binds here whether or not it has a value, so the declared type decides the field
        /// class, not whether a value is present.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, Guid? value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new NullableGuidValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, Guid? value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new NullableGuidValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion

        #region byte[]

        /// <summary>
        /// Byte arrays have no nullable overload because arrays are reference types; the array
        /// reference is passed to ByteArrayValueField as received.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, string name, byte[] value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new ByteArrayValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        /// <summary>
        /// This is the last typed overload, so values of types with no overload here, such as
        /// TimeSpan or DateTimeOffset, resolve to the object-typed AddField in
        /// ValueFieldsFluentApi, whose runtime dispatch throws NotSupportedException for them.
        /// </summary>
        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, byte[] value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new ByteArrayValueField(query.Database.Naming.GetName(name), value));
            return query;
        }

        #endregion
    }
}

/*
 * Adds fields whose C# type is known only at run time. Values typed as object, passed one at a
 * time or from a dictionary, are matched against a fixed list of runtime types and wrapped in the
 * matching field class before AddFieldCore. Raw fields take a preformatted string without any type
 * dispatch.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
    public static class ValueFieldsFluentApi
    {
        public static TQuery AddField<TQuery>(this TQuery query, string name, object value)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(CreateField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddFields<TQuery>(this TQuery query, Dictionary<string, object> values)
            where TQuery : ValueFieldsDMLQuery
        {
            // Pairs are added in the dictionary's enumeration order; if one value has an
            // unsupported type, the exception stops the loop and the fields added before it stay
            // on the query.
            foreach (var field in values)
                query.AddFieldCore(CreateField(query.Database.Naming.GetName(field.Key), field.Value));
            return query;
        }

        public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, object value)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(CreateField(query.Database.Naming.GetName(name), value));
            return query;
        }

        public static TQuery AddRawValueField<TQuery>(this TQuery query, string name, string escapedValue)
            where TQuery : ValueFieldsDMLQuery
        {
            query.AddFieldCore(new RawValueField(query.Database.Naming.GetName(name), escapedValue));
            return query;
        }

        public static TQuery AddRawValueField<TQuery, TEnum>(this TQuery query, TEnum name, string escapedValue)
            where TQuery : ValueFieldsDMLQuery where TEnum : Enum
        {
            query.AddFieldCore(new RawValueField(query.Database.Naming.GetName(name), escapedValue));
            return query;
        }

        private static ValueField CreateField(string name, object value)
        {
            // Null carries no runtime type, so it becomes NullValueField; a boxed bool? holding
            // null also arrives here as null, while one holding true arrives as a boxed bool and
            // becomes BoolValueField.
            if (value == null)
                return new NullValueField(name);

            if (value is bool b)
                return new BoolValueField(name, b);

            if (value is byte b1)
                return new ByteValueField(name, b1);

            if (value is short s)
                return new ShortValueField(name, s);

            if (value is int i)
                return new IntValueField(name, i);

            if (value is long l)
                return new LongValueField(name, l);

            if (value is float f)
                return new FloatValueField(name, f);

            if (value is double d)
                return new DoubleValueField(name, d);

            if (value is decimal dec)
                return new DecimalValueField(name, dec);

            if (value is string s1)
                return new StringValueField(name, s1);

            if (value is DateTime dt)
                return new DateTimeValueField(name, dt);

            if (value is Guid g)
                return new GuidValueField(name, g);

            if (value is byte[] bytes)
                return new ByteArrayValueField(name, bytes);

            // Each test matches the exact runtime type, so a boxed int never becomes
            // LongValueField; any type outside this list, such as TimeSpan or DateTimeOffset,
            // throws with the type's full name as the message.
            throw new NotSupportedException(value.GetType().FullName);
        }
    }
}

/*
 * Supplies one shared reader of a single column value for each supported type T. The static
 * constructor looks T up in a table of factories and stores the created action in Instance. The
 * three Read overloads drain the reader into a List, HashSet or other collection, taking column 0
 * of each row.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    public abstract class ValueReadAction<T>
    {
        public static ValueReadAction<T> Instance { get; }

        /// <summary>
        /// Maps each supported type to a factory. Only the factory for T is invoked, once per
        /// closed generic type.
        /// </summary>
        private static readonly Dictionary<Type, Func<object>> _types;

        static ValueReadAction()
        {
            // string maps to ValueReadActionNullableString, so string columns yield null for
            // database NULLs instead of throwing.
            _types = new Dictionary<Type, Func<object>>
            {
                { typeof(bool), () => new ValueReadActionBool() },
                { typeof(bool?), () => new ValueReadActionNullableBool() },

                { typeof(byte), () => new ValueReadActionByte() },
                { typeof(byte?), () => new ValueReadActionNullableByte() },

                { typeof(byte[]), () => new ValueReadActionByteArray() },

                { typeof(short), () => new ValueReadActionShort() },
                { typeof(short?), () => new ValueReadActionNullableShort() },

                { typeof(int), () => new ValueReadActionInt() },
                { typeof(int?), () => new ValueReadActionNullableInt() },

                { typeof(long), () => new ValueReadActionLong() },
                { typeof(long?), () => new ValueReadActionNullableLong() },

                { typeof(float), () => new ValueReadActionFloat() },
                { typeof(float?), () => new ValueReadActionNullableFloat() },

                { typeof(double), () => new ValueReadActionDouble() },
                { typeof(double?), () => new ValueReadActionNullableDouble() },

                { typeof(decimal), () => new ValueReadActionDecimal() },
                { typeof(decimal?), () => new ValueReadActionNullableDecimal() },

                { typeof(string), () => new ValueReadActionNullableString() },

                { typeof(DateTime), () => new ValueReadActionDateTime() },
                { typeof(DateTime?), () => new ValueReadActionNullableDateTime() },

                { typeof(TimeSpan), () => new ValueReadActionTimeSpan() },
                { typeof(TimeSpan?), () => new ValueReadActionNullableTimeSpan() },

                { typeof(Guid), () => new ValueReadActionGuid() },
                { typeof(Guid?), () => new ValueReadActionNullableGuid() },
            };

            Type type = typeof(T);
            // An unsupported T throws NotSupportedException from this static constructor. The
            // runtime then reports it as a TypeInitializationException on every later use of
            // ValueReadAction<T>.
            if (!_types.TryGetValue(type, out Func<object> instance))
            {
                throw new NotSupportedException(type.FullName);
            }

            Instance = (ValueReadAction<T>)instance();
        }

        /// <summary>
        /// Reads the value at the given column of the current row. The caller must already have
        /// advanced the reader onto a row.
        /// </summary>
        public abstract T Read(DbDataReader reader, int index);

        /// <summary>
        /// Consumes all remaining rows. For an empty result the list is left unchanged.
        /// </summary>
        public void Read(List<T> source, DbDataReader reader)
        {
            while (reader.Read())
            {
                source.Add(Read(reader, 0));
            }
        }

        public void Read(HashSet<T> source, DbDataReader reader)
        {
            while (reader.Read())
            {
                source.Add(Read(reader, 0));
            }
        }

        public void Read(ICollection<T> source, DbDataReader reader)
        {
            while (reader.Read())
            {
                source.Add(Read(reader, 0));
            }
        }
    }
}

/*
 * Supplies the equality and default tests for value-type columns. Plain structs compare through
 * IEquatable and treat default(T) as the default. Nullable columns treat null as the default, and
 * nullable structs also compare values, with two nulls counted as equal.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public abstract class StructDynamicDataColumn<T> : DynamicDataColumnWithFallbackValue<T> where T : struct, IEquatable<T>
    {
        public StructDynamicDataColumn(String name, Int32 rowCapacity) : base(name, rowCapacity)
        {
        }

        protected sealed override Boolean Equals(T x, T y) => x.Equals(y);

        /// <summary>
        /// E.g. for Int32, 0 is the default, so SetValue writing 0 past the end stores nothing.
        /// </summary>
        protected sealed override Boolean IsDefault(T value) => value.Equals(default(T));
    }

    [DataContract]
    public abstract class NullableDynamicDataColumn<T> : DynamicDataColumnWithFallbackValue<Nullable<T>> where T : struct
    {
        public NullableDynamicDataColumn(String name, Int32 rowCapacity) : base(name, rowCapacity)
        {
        }

        protected sealed override Boolean IsDefault(Nullable<T> value) => !value.HasValue;
    }

    [DataContract]
    public abstract class NullableStructDynamicDataColumn<T> : NullableDynamicDataColumn<T> where T : struct, IEquatable<T>
    {
        public NullableStructDynamicDataColumn(String name, Int32 rowCapacity) : base(name, rowCapacity)
        {
        }

        /// <summary>
        /// A null and a value are unequal, so a trailing run of nulls is trimmed only when the
        /// fallback is null.
        /// </summary>
        protected sealed override Boolean Equals(Nullable<T> x, Nullable<T> y)
        {
            if (x.HasValue && y.HasValue)
                return x.Value.Equals(y.Value);

            return !x.HasValue && !y.HasValue;
        }
    }
}

/*
 * Parameter value holder in two layers. The non-generic base carries only an Id and reports no
 * type or value. The sealed generic subclass stores a typed Value and exposes it as Type and as a
 * boxed object.
 */
using System;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.DataExchange
{
    public class DataExchangeParameter
    {
        internal DataExchangeParameter(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public virtual Type Type => null;

        public virtual object GetValue()
        {
            return null;
        }

        public override string ToString()
        {
            // Among the types here, only a plain base instance has a null Type, since the generic
            // subclass always returns typeof(T).
            if (Type is null)
            {
                return $"[{Id}] NULL";
            }

            // A reference-typed parameter whose Value is null prints nothing after the "] "
            // because interpolation turns null into an empty string.
            return $"[{Id}:{Type.GetDisplayName()}] {GetValue()}";
        }
    }

    public sealed class DataExchangeParameter<T> : DataExchangeParameter
    {
        internal DataExchangeParameter(int id, T value) : base(id)
        {
            Value = value;
        }

		public sealed override Type Type => typeof(T);

		public T Value { get; }

        public sealed override object GetValue() => Value;
    }
}

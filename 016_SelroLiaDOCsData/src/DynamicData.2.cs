/*
 * Wraps float arrays and arrays of nullable floats as data-contract objects. Each wrapper comes
 * from its static Create, which returns null instead of a wrapper when the array is null.
 * GetValue, GetWrappedValue and SetValue all read or replace the one Value property, and Clone
 * builds a new wrapper over a copy of the array.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Serialization;
using SelroLia.DOCs.Common.WCF.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class SingleArrayDynamicData : ArrayDynamicData<Single>
    {
        private SingleArrayDynamicData()
        {
        }

        public static SingleArrayDynamicData Create(Single[] value)
        {
            return value == null ? null : new SingleArrayDynamicData { Value = value };
        }

        /// <summary>
        /// Order 300 sets this member's place among the contract's members, and EmitDefaultValue
        /// false leaves the member out of the output when the array is null.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual Single[] Value { get; set; }

        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        public sealed override Single[] GetValue()
        {
            return Value;
        }

        public sealed override void SetValue(Single[] value)
        {
            Value = value;
        }

        /// <summary>
        /// Array.Clone copies the elements into a new array, so setting index 0 of the clone to
        /// 2.5f leaves the original unchanged; a null Value stays null.
        /// </summary>
        public sealed override DynamicData<Single[]> Clone()
        {
            return new SingleArrayDynamicData
            {
                Value = (Single[])Value?.Clone()
            };
        }
    }

    [DataContract]
    public class NullableSingleArrayDynamicData : ArrayDynamicData<Nullable<Single>>
    {
        private NullableSingleArrayDynamicData()
        {
        }

        public static NullableSingleArrayDynamicData Create(Nullable<Single>[] value)
        {
            return value == null ? null : new NullableSingleArrayDynamicData { Value = value };
        }

        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual Nullable<Single>[] Value { get; set; }

        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        public sealed override Nullable<Single>[] GetValue()
        {
            return Value;
        }

        public sealed override void SetValue(Nullable<Single>[] value)
        {
            Value = value;
        }

        public sealed override DynamicData<Nullable<Single>[]> Clone()
        {
            return new NullableSingleArrayDynamicData
            {
                Value = (Nullable<Single>[])Value?.Clone()
            };
        }
    }
}

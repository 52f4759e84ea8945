/*
 * Wraps a List<long?> as a serializable dynamic value tagged Int64 with a nullable-list structure.
 * Create is the public way in and turns a null list into a null result. GetValue, SetValue and
 * GetWrappedValue all share the one Value property without copying it, while Clone builds a
 * separate list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class NullableInt64ListDynamicData : ListDynamicData<long?>
    {
        #region Constructors

        private NullableInt64ListDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// The caller's list is kept as it is, so later edits to that list show through this
        /// wrapper.
        /// </summary>
        public static NullableInt64ListDynamicData Create(List<long?> value)
        {
            if(value != null)
            {
                return new NullableInt64ListDynamicData()
                {
                    Value = value
                };
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Overridden properties

        public override DynamicDataType Type
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => DynamicDataType.Int64;
        }

        public override DynamicDataStructureType StructureType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => DynamicDataStructureType.NullableList;
        }

        /// <summary>
        /// Left out of the serialized form when null; Order 300 fixes its place among the
        /// contract's members.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<long?> Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<long?> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<long?> value)
        {
            Value = value;
        }

        /// <summary>
        /// Only a missing list counts as null: an empty list, or one holding only null elements,
        /// still reports false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<List<long?>> Clone()
        {
            // ToList copies the elements into a new list, so adding, removing or replacing items
            // in either list leaves the other alone; a null Value stays null.
            return new NullableInt64ListDynamicData()
            {
                Value = Value?.ToList()
            };
        }

        #endregion
    }
}

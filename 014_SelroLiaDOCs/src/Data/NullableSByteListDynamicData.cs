/*
 * Wraps a List<sbyte?> as a serializable dynamic value tagged SByte with a nullable-list
 * structure. Create is the public way in and turns a null list into a null result. The getters,
 * SetValue and GetWrappedValue share the one stored list without copying it, while Clone builds an
 * independent list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class NullableSByteListDynamicData : ListDynamicData<sbyte?>
    {
        #region Constructors

        private NullableSByteListDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// The caller's list is stored by reference, so later changes to it are visible here.
        /// </summary>
        public static NullableSByteListDynamicData Create(List<sbyte?> value)
        {
            if(value != null)
            {
                return new NullableSByteListDynamicData()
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
            get => DynamicDataType.SByte;
        }

        public override DynamicDataStructureType StructureType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => DynamicDataStructureType.NullableList;
        }

        /// <summary>
        /// Skipped in the serialized form when null; Order 300 places it among the contract's
        /// members.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<sbyte?> Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<sbyte?> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<sbyte?> value)
        {
            Value = value;
        }

        /// <summary>
        /// An empty list, or a list whose items are all null, is not null here; only a missing list
        /// is.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<List<sbyte?>> Clone()
        {
            // ToList copies the elements into a fresh list, so changes to either list's contents
            // do not reach the other; a null Value stays null.
            return new NullableSByteListDynamicData()
            {
                Value = Value?.ToList()
            };
        }

        #endregion
    }
}

/*
 * Wraps a List<float> as a serializable dynamic value tagged Single with a List structure. Create
 * is the public way in and turns a null list into a null result. The getters and SetValue share
 * the one stored list without copying it, while Clone gives an independent list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class SingleListDynamicData : ListDynamicData<float>
    {
        #region Constructors

        private SingleListDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// The caller's list is stored by reference, so later edits to it show through this
        /// wrapper.
        /// </summary>
        public static SingleListDynamicData Create(List<float> value)
        {
            if(value != null)
            {
                return new SingleListDynamicData()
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
            get => DynamicDataType.Single;
        }

        public override DynamicDataStructureType StructureType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => DynamicDataStructureType.List;
        }

        /// <summary>
        /// Omitted from the serialized form when null; Order 300 fixes its place among the members.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<float> Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<float> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<float> value)
        {
            Value = value;
        }

        /// <summary>
        /// An empty list is still a value and reports false; only a missing list is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<List<float>> Clone()
        {
            // ToList copies the float elements into a new list, so adding, removing or replacing
            // items in either list leaves the other alone; a null Value stays null.
            return new SingleListDynamicData()
            {
                Value = Value?.ToList()
            };
        }

        #endregion
    }
}

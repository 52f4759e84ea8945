/*
 * Wraps a List<string> as a serializable dynamic value tagged String with a List structure. Create
 * is the public way in and turns a null list into a null result. The getters and SetValue share
 * the one stored list without copying it, while Clone builds a separate list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class StringListDynamicData : ListDynamicData<string>
    {
        #region Constructors

        private StringListDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// The caller's list is stored by reference, so later edits to it show through this
        /// wrapper.
        /// </summary>
        public static StringListDynamicData Create(List<string> value)
        {
            if(value != null)
            {
                return new StringListDynamicData()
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
            get => DynamicDataType.String;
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
        public virtual List<string> Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<string> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<string> value)
        {
            Value = value;
        }

        /// <summary>
        /// An empty list, or one holding only null strings, reports false; only a missing list is
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<List<string>> Clone()
        {
            // ToList creates a new list holding the same string references, so adding, removing or
            // replacing items in either list leaves the other alone; a null Value stays null.
            return new StringListDynamicData()
            {
                Value = Value?.ToList()
            };
        }

        #endregion
    }
}

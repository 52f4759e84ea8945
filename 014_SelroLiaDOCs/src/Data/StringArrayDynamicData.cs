/*
 * Wraps a string[] as a serializable dynamic value tagged String with an Array structure. Create
 * is the public way in and returns null for a null array, though individual slots may hold null
 * strings. The getters and SetValue share the stored array itself, and only Clone makes a new
 * array.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class StringArrayDynamicData : ArrayDynamicData<string>
    {
        #region Constructors

        private StringArrayDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// No copy is made, so writes into the caller's array change this wrapper's value too.
        /// </summary>
        public static StringArrayDynamicData Create(string[] value)
        {
            if(value != null)
            {
                return new StringArrayDynamicData()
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
            get => DynamicDataStructureType.Array;
        }

        /// <summary>
        /// Left out of the serialized form when null; Order 300 fixes its position among the
        /// members.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual string[] Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(string[] value)
        {
            Value = value;
        }

        /// <summary>
        /// A zero-length array, or one whose slots are all null strings, still reports false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<string[]> Clone()
        {
            // Array.Clone makes a new array that refers to the same string instances; replacing a
            // slot in one array does not affect the other.
            return new StringArrayDynamicData()
            {
                Value = (string[])Value?.Clone()
            };
        }

        #endregion
    }
}

/*
 * Holds a single string as a serializable dynamic value tagged String with a Simple structure.
 * Create returns null for a null string, while any non-null string, including an empty one, gets a
 * wrapper. SetValue(null) can later empty an instance, and IsNull then reports it. ToString and
 * GetString both return the raw stored text unchanged.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class StringDynamicData : DynamicData<string>
    {
        #region Constructors

        private StringDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Only a null argument is rejected; the text itself is not checked.
        /// </summary>
        public static StringDynamicData Create(string value)
        {
            if(value != null)
            {
                return new StringDynamicData()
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
            get => DynamicDataStructureType.Simple;
        }

        /// <summary>
        /// With EmitDefaultValue false, a null string is not written out; Order 200 sets its
        /// position among the members.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual string Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(string value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// Sharing the same string reference is enough here, because a string's contents cannot be
        /// changed in place.
        /// </summary>
        public sealed override DynamicData<string> Clone()
        {
            return new StringDynamicData()
            {
                Value = Value
            };
        }

        /// <summary>
        /// Returns the stored text itself, so the result is null when SetValue(null) has emptied
        /// this wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Gives back the text with no formatting or culture step, unlike the numeric wrappers.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string GetString()
        {
            return Value;
        }

        #endregion
    }
}

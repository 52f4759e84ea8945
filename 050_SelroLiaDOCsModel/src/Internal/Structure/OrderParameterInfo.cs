/*
 * Describes an object's order number as an int system parameter and serializes it the same way as
 * the ID and version parameters. A null value serializes to null, and anything else is coerced to
 * int and written as its decimal string.
 */
using System;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class OrderParameterInfo : SystemParameterInfo
    {
        public OrderParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("10276E9F-79F3-4046-9368-18484C83FEFA"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.Int; }
        }

        public override string Name
        {
            get { return Texts.OrderParameter; }
        }

        public override string Comment
        {
            get { return Texts.ObjectOrderNumber; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.Order; }
        }

        public override string SerializeValue(object value, ObjectSerializationMode mode)
        {
            if (value == null)
                return null;

            // Convert.ToInt32 throws on non-numeric text or on values outside the int range, so
            // only ParseValue turns bad input into null.
            if (!(value is int))
                value = Convert.ToInt32(value);

            return value.ToString();
        }

        public override object ParseValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            // Empty text and unparsable text both map to null, so the result does not distinguish
            // a missing value from a malformed one.
            if (!int.TryParse(value, out int result))
                return null;

            return result;
        }
    }
}

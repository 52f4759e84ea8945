/*
 * Describes an object's built-in integer "ID" column as a system parameter that is both the
 * primary key and a system key, and converts its values to and from text. SerializeValue and
 * ParseValue mirror each other for integers: 42 becomes "42", and "42" becomes 42.
 */
using System;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class ObjectIdParameterInfo : SystemParameterInfo
    {
        public ObjectIdParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("647AD6C4-A23C-403E-BAB1-AC57E696F396"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.Int; }
        }

        public override string Name
        {
            get { return "ID"; }
        }

        public override string Comment
        {
            get { return Texts.ObjectIdParameter; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.ObjectId; }
        }

        public override bool IsPrimaryKey
        {
            get { return true; }
        }

        public override bool IsSystemKey
        {
            get { return true; }
        }

        public override string SerializeValue(object value, ObjectSerializationMode mode)
        {
            if (value == null)
                return null;

            // Values that are not int, such as a long or a numeric string, are coerced with
            // Convert.ToInt32. Non-numeric text or a value outside the int range throws here
            // instead of returning null.
            if (!(value is int))
                value = Convert.ToInt32(value);

            return value.ToString();
        }

        public override object ParseValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            int result;
            // Text that is not a valid int, for example "abc" or "3000000000", yields null instead
            // of throwing.
            if (!int.TryParse(value, out result))
                return null;

            return result;
        }
    }
}

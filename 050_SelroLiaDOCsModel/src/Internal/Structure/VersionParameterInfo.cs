/*
 * Describes an object's integer version number as a system parameter. Serialization writes null
 * for null and the decimal string otherwise, and parsing reverses it, so 3 becomes "3" and "3"
 * becomes 3.
 */
using System;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class VersionParameterInfo : SystemParameterInfo
    {
        public VersionParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("F65F0D04-DAC4-45B9-B007-52F64D116663"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.Int; }
        }

        public override string Name
        {
            get { return Texts.VersionText; }
        }

        public override string Comment
        {
            get { return Texts.ObjectVersion; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.Version; }
        }

        public override string SerializeValue(object value, ObjectSerializationMode mode)
        {
            if (value == null)
                return null;

            // Convert.ToInt32 throws for non-numeric text or values beyond the int range. A double
            // such as 2.5 is rounded to even, giving 2.
            if (!(value is int))
                value = Convert.ToInt32(value);

            return value.ToString();
        }

        public override object ParseValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            int result;
            // Empty or non-integer text yields null instead of an exception.
            if (!int.TryParse(value, out result))
                return null;

            return result;
        }
    }
}

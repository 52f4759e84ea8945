/*
 * A string parameter whose empty value is string.Empty rather than null. When ParameterInfo.Length
 * is positive, it is enforced as the maximum length on both conversion paths. A Guid input is
 * stored as its standard string form, and GetGuid parses the text back, falling back to the base
 * result when the text is not a Guid.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Exceptions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Parameters
{
	public class StringParameter : Parameter<string>
	{
        public StringParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
        { }

        /// <summary>
        /// A null string and "" both count as empty.
        /// </summary>
        public override bool IsEmpty => string.IsNullOrEmpty(_value);

        public override string GetString()
        {
            return _value;
        }

        public override Guid GetGuid()
        {
            if (!Guid.TryParse(_value, out var value))
            {
                return base.GetGuid();
            }
            return value;
        }

        protected override string GetEmptyTValue()
        {
            return string.Empty;
        }

        protected override string ConvertNewValue(object value)
        {
            if (value is Guid guid)
            {
                // The Guid becomes its 36-character form before the length check, so a Length from
                // 1 to 35 rejects every Guid.
                value = guid.ToString();
            }

            var newValue = base.ConvertNewValue(value);

            // A Length of zero or less means no limit. With Length 10, an 11-character string
            // throws ArgumentOutOfRangeException.
            if (newValue != null && ParameterInfo.Length > 0 && newValue.Length > ParameterInfo.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(value), string.Format(Messages.MaxParameterStringLengthError, ParameterInfo.Name, ParameterInfo.Length));
            }

            return newValue;
        }

        protected override string ConvertNewValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (ParameterInfo.Length > 0 && value.Length > ParameterInfo.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(value), string.Format(Messages.MaxParameterStringLengthError, ParameterInfo.Name, ParameterInfo.Length));
            }

            return value;
        }

        protected sealed override void SetServerValue(string value)
        {
            // Server values go through the same length check. With this class's conversion, null
            // becomes string.Empty, so the null flag ends up false.
            _value = ConvertNewValue(value);
            _isNull = _value == null;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.String;
        }
    }
}

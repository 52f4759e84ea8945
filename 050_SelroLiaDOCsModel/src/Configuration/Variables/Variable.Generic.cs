/*
 * Holds one scalar value of a supported type and tracks whether it is null apart from the stored
 * value. Values assigned through the base Value property reach SetValue, which converts them to T,
 * and the value is read from and written to XML element text in invariant culture. The base
 * class's Read and Write handle Name and Comment first and then call the sealed XML hooks here.
 */
using System;
using System.Xml;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class Variable<T> : Variable
    {
        private T _value;
        private Boolean _isNull;

        #region Constructors

        public Variable()
        {
            // Type is typeof(T), so for example Variable<short> throws here because short is not
            // in SupportedTypes.
            if (!SupportedTypes.Contains(Type))
                throw new NotSupportedException(String.Format(Resources.Strings.Messages.TypeNotSupportedException, Type.FullName));

            SetDefaultValue();
        }

        public Variable(Variable<T> source)
            : base(source)
        {
            _value = source._value;
            _isNull = source._isNull;
        }

        #endregion Constructors

        public override Type Type { get { return typeof(T); } }
        public override Boolean IsNull { get { return _isNull; } }

        public new T Value
        {
            get { return _value; }
            // Goes through the base setter so that SetValue runs and the owning collection raises
            // its value-changed event.
            set { base.Value = value; }
        }

        protected override Object GetValue()
        {
            return _isNull ? null : (Object)_value;
        }

        protected override void SetValue(Object value)
        {
            if (value == null || value is DBNull)
                _value = default(T);
            else
                _value = value is T typedValue ? typedValue :
                    (T)SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers.TypeHelper.Convert(value, Type, true, false);

            // IsNull follows the converted value: for a non-nullable T such as int, null or DBNull
            // becomes 0 and IsNull stays false.
            _isNull = _value == null;
        }

        public override void SetDefaultValue()
        {
            _value = default(T);
            _isNull = (_value == null);
        }

        protected sealed override void ReadXml(XmlReader reader)
        {
            SetDefaultValue();

            // true.ToString() is "True", so only that exact attribute text marks the value null.
            _isNull = reader.GetAttribute("Null") == true.ToString();
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            
            if (isEmpty)
                return;

            // Text that fails to parse is ignored and the default set above stays.
            try
            {
                var value = reader.ReadContentAsString();
                var type = Type;

                // Nullable types are parsed as their underlying type, because Convert.ChangeType
                // cannot target Nullable<T>; for example, int? parses as int.
                if (type.IsNullable())
                    type = type.GetGenericArguments()[0];

                if (type == typeof(Guid))
                    _value = (T)(object)new Guid(value);
                else
                    _value = (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }

            reader.ReadEndElement();
        }

        protected sealed override void WriteXml(XmlWriter writer)
        {
            if (_isNull)
            {
                writer.WriteAttributeString("Null", true.ToString());
                return;
            }

            // A default value such as 0 or false writes no text, and ReadXml reads such an empty
            // element back as the same default.
            if (!Equals(_value, default(T)))
                writer.WriteValue(Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public override Variable Clone()
        {
            return new Variable<T>(this);
        }
    }
}

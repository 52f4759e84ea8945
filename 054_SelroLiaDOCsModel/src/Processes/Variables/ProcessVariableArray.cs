using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Processes.Variables
{
    public class ProcessVariableArray<T> : ProcessVariable
    {
        #region Fields

        private bool _isNull;
        private T[] _value;
        private string[] _serializedValue;

        #endregion Fields

        #region Constructors

        public ProcessVariableArray()
        {
            if (!SupportedTypes.Contains(Type) && !SupportedTypesEx.Contains(Type))
                throw new NotSupportedException(string.Format(DOCs.Resources.Strings.Messages.TypeNotSupportedException, Type.FullName));

            SetDefaultValue();
        }

        public ProcessVariableArray(ProcessVariableArray<T> source)
            : base(source)
        {
            _isNull = source._isNull;
            _value = source._value;
            _serializedValue = source._serializedValue;
        }

        #endregion Constructors

        #region Properties

        public new T[] Value
        {
            get
            {
                if (_serializedValue != null)
                    DeserializeValue();

                return _value;
            }
            set
            {
                base.Value = value;
            }
        }

        public override bool IsArray { get { return true; } }

        public override Type Type { get { return typeof(T); } }

        public override bool IsNull { get { return _isNull; } }

        #endregion Properties

        #region Methods

        protected override object GetValue()
        {
            if (_isNull)
                return _value;

            if (_serializedValue != null)
                DeserializeValue();

            return _value;
        }

        private T[] ConvertValue(object value)
        {
            if (value == null || value is DBNull)
                return Array.Empty<T>();

            T[] addArr = null;
            Type valueType = value.GetType();

            if (valueType.IsArray)
            {
                if (valueType.GetElementType() == typeof(T))
                    addArr = (T[])value;
                else
                {
                    addArr = GetConvertedArray(Connection, value, ReferenceGuid);
                }

                addArr = addArr.Where(v => v != null).ToArray();
            }
            else if (valueType.IsGenericType)
            {
                Type genericDefinition = valueType.GetGenericTypeDefinition();

                if (genericDefinition.IsAssignableFrom(typeof(IEnumerable<>)) || genericDefinition.GetInterfaces().Any(o => o.IsAssignableFrom(typeof(IEnumerable<>))))
                    addArr = GetConvertedArray(Connection, value, ReferenceGuid);
            }

            return addArr ?? Array.Empty<T>();
        }

        protected override void SetValue(object value)
        {
            T[] oldValue = (T[])GetValue();

            T[] newValue = ConvertValue(value);

            if ((oldValue == null && newValue == null) || (oldValue != null && newValue != null && oldValue.Length == newValue.Length && oldValue.SequenceEqual(newValue)))
                return;

            IsChanged = true;

            if (Variables is { } variables)
                variables.IsChangedValues = true;

            _serializedValue = null;

            _value = newValue;
            _isNull = newValue.IsNullOrEmpty();
        }

        protected override void ReadXml(global::System.Xml.XmlReader reader)
        {
            SetDefaultValue();
            _isNull = reader.GetAttribute("Null") == true.ToString();

            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmptyElement)
                return;

            List<string> list = new List<string>();

            try
            {
                while (reader.Name == "Item" || (reader.NodeType != global::System.Xml.XmlNodeType.Element && reader.NodeType != global::System.Xml.XmlNodeType.EndElement))
                {
                    if (reader.NodeType == global::System.Xml.XmlNodeType.Text)
                        list.Add(reader.Value);

                    if (!reader.Read())
                        break;
                }

                _serializedValue = list.ToArray();
            }
            catch
            {
            }

            reader.ReadEndElement();
        }

        private void DeserializeValue()
        {
            string[] deserializedValue = _serializedValue;

            if (deserializedValue == null)
                return;

            try
            {
                _value = deserializedValue.Select<string, object>(DeserializeValue).OfType<T>().ToArray();

                _isNull = _value.Length == 0;
                _serializedValue = null;
            }
            catch
            {
            }
        }

        public sealed override object ConvertFrom(object value)
        {
            return BaseVariablesHelper.ConvertArrayFrom(new ProcessTypeDescriptorContext(Connection), Type, value);
        }

        public sealed override bool CanConvertFrom(Type sourceType)
        {
            return BaseVariablesHelper.CanConvertArrayFrom(new ProcessTypeDescriptorContext(Connection), Type, sourceType);
        }

        public sealed override object ConvertTo(object value, Type destinationType)
        {
            return BaseVariablesHelper.ConvertArrayTo(new ProcessTypeDescriptorContext(Connection), Type, destinationType, value);
        }

        public override bool CanConvertTo(Type destinationType)
        {
            return BaseVariablesHelper.CanConvertArrayTo(new ProcessTypeDescriptorContext(Connection), Type, destinationType);
        }

        #region XML Serialization

        protected override void WriteXml(global::System.Xml.XmlWriter writer)
        {
            if (_isNull)
            {
                writer.WriteAttributeString("Null", true.ToString());
                return;
            }

            if (_serializedValue != null)
            {
                foreach (string item in _serializedValue.Where(v => v != null))
                {
                    writer.WriteStartElement("Item");
                    writer.WriteValue(item);
                    writer.WriteEndElement();
                }
            }
            else
            {
                ProcessTypeDescriptorContext context = new ProcessTypeDescriptorContext(Connection);

                foreach (T item in _value.Where(v => v != null))
                {
                    writer.WriteStartElement("Item");
                    writer.WriteValue(SerializeValue(context, item));
                    writer.WriteEndElement();
                }
            }
        }

        internal sealed override string SerializeValue(object value)
        {
            ProcessTypeDescriptorContext context = new ProcessTypeDescriptorContext(Connection);

            if (value is string stringValue)
                return stringValue;

            if (value is T typedValue)
                return SerializeValue(context, typedValue);

            if (value is IConvertible)
                return SerializeValue(context, (T)Convert.ChangeType(value, typeof(T)));

            return SerializeValue(context, default);
        }

        internal virtual string SerializeValue(System.ComponentModel.ITypeDescriptorContext context, T value)
        {
            if (!SerializationConverters.TryGetValue(Type, out TypeConverter converter) || converter is null)
                converter = TypeDescriptor.GetConverter(Type);

            if (converter != null && converter.CanConvertTo(context, typeof(string)))
                return converter.ConvertToString(context, CultureInfo.InvariantCulture, value);

            if (value is IConvertible)
                return Convert.ToString(value, CultureInfo.InvariantCulture);

            return null;
        }

        internal sealed override object DeserializeValue(string stringValue)
        {
            return DeserializeValueInternal<T>(stringValue);
        }

        #endregion XML Serialization

        public sealed override Variable Clone()
        {
            return new ProcessVariableArray<T>(this);
        }

        internal sealed override bool CompareValueForGetChanges(ProcessVariable variable)
        {
            if (IsChanged)
                return false;

            if (variable is ProcessVariableArray<T> source && (_serializedValue != null || !IsChanged) && (source._serializedValue != null || !IsChanged))
                return true;

            object sourceValue = variable.Value;

            if (GetConvertedArray(Connection, sourceValue, ReferenceGuid) is { } array)
                return Value.SequenceEqual(array);

            return Value == null;
        }

        public T[] GetConvertedArray(ServerConnection connection, object value, Guid referenceGuid)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            if (!(value is IEnumerable ie))
                return null;

            List<T> addArr = new List<T>();

            foreach (var item in ie)
            {
                T converted = ConvertValue<T>(item, out bool isConverted);

                if (isConverted)
                    addArr.Add(converted);
            }

            return addArr.ToArray();
        }

        public override void SetDefaultValue()
        {
            _value = Array.Empty<T>();
            _isNull = true;
            _serializedValue = null;
        }

        public override IList<ComparisonOperator> GetComparisonOperators()
        {
            if (_comparisonArrayOperations.TryGetValue(Type, out ComparisonOperator[] arr))
            {
                List<ComparisonOperator> res1 = new List<ComparisonOperator>(arr.Length);
                res1.AddRange(arr);

                return res1;
            }

            List<ComparisonOperator> res2 = new List<ComparisonOperator>(_standardArrayComparisonOperations.Length);
            res2.AddRange(_standardArrayComparisonOperations);

            return res2;
        }

        #endregion Methods
    }
}

/*
 * Adds a Guid to a Parameter, and a generic subclass holds the value as a typed property.
 * CreateSerializableParameter switches on the stored DynamicDataType to choose
 * GeneratedParameter<T>. It copies the id, the Guid and the same DataValue instance into it. The
 * generic form's ToNonSerializableParameter unwraps the value back into a plain
 * GeneratedParameter. Unlike the extended variant, no text serializer members or element name are
 * overridden here.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class GeneratedParameter : Parameter
    {
        public GeneratedParameter() : base()
        {
        }

        public GeneratedParameter(int parameterId, Guid parameterGuid, object value)
              : base(parameterId, value)
        {
            ParameterGuid = parameterGuid;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("Guid")]
        public virtual Guid ParameterGuid
        {
            get;
            set;
        }

        public override Parameter CreateSerializableParameter()
        {
            // Returns null when there is no value or the value is null, so no typed parameter is
            // made.
            if (DataValue == null || DataValue.IsNull())
            {
                return null;
            }
            switch (DataValue.Type)
            {
                case DynamicDataType.Int32:
                    {
                        return new GeneratedParameter<Int32> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.String:
                    {
                        return new GeneratedParameter<String> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.Guid:
                    {
                        return new GeneratedParameter<Guid> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.DateTime:
                    {
                        return new GeneratedParameter<DateTime> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                // Byte stands for both a single byte and a byte array; IsArray decides between
                // GeneratedParameter<Byte[]> and GeneratedParameter<Byte>.
                case DynamicDataType.Byte:
                    {
                        return DataValue.IsArray
                               ? (GeneratedParameter)new GeneratedParameter<Byte[]> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue }
                               : new GeneratedParameter<Byte> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.Double:
                    {
                        return new GeneratedParameter<Double> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.Boolean:
                    {
                        return new GeneratedParameter<Boolean> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.Single:
                    {
                        return new GeneratedParameter<Single> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.Decimal:
                    {
                        return new GeneratedParameter<Decimal> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.Int16:
                    {
                        return new GeneratedParameter<Int16> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                case DynamicDataType.Int64:
                    {
                        return new GeneratedParameter<long> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
                    }
                default:
                    {
                        // For any other type the generic type is built at run time from Value's
                        // runtime type, then id, Guid and DataValue are set one by one.
                        var param = (GeneratedParameter)Activator.CreateInstance(typeof(GeneratedParameter<>).MakeGenericType(Value.GetType()));
                        param.ParameterId = ParameterId;
                        param.ParameterGuid = ParameterGuid;
                        param.DataValue = DataValue;
                        return param;

                    }
            }
        }

        internal override Parameter ToNonSerializableParameter()
        {
            // Already the plain form, so it returns the same instance.
            return this;
        }
    }

    /// <summary>
    /// Typed form: TypedValue reads and writes DataValue through DynamicData&lt;T&gt;.
    /// </summary>
    public class GeneratedParameter<T> : GeneratedParameter
    {
        public GeneratedParameter()
              : base()
        {
        }

        public GeneratedParameter(int parameterId, Guid parameterGuid, T value)
            : base()
        {
            ParameterId = parameterId;
            ParameterGuid = parameterGuid;

            SetDataValue(value);
        }

        [System.Xml.Serialization.XmlAttribute("Value")]
        public T TypedValue
        {
            get
            {
                // A null DataValue gives default(T). A DataValue of another type makes the cast
                // throw InvalidCastException.
                return DataValue == null
                       ? default(T)
                       : ((DynamicData<T>)DataValue).GetValue();
            }
            set
            {
                SetDataValue(value);
            }
        }

        private void SetDataValue(T value)
        {
            // DBNull becomes a null DataValue rather than being wrapped.
            DataValue = value is DBNull ? null : DynamicData.Create<T>(value);
        }

        internal override Parameter ToNonSerializableParameter()
        {
            // Builds a new plain GeneratedParameter with the unwrapped value, or null when there
            // is no value.
            return new GeneratedParameter(ParameterId, ParameterGuid, DataValue == null ? null : DataValue.UnwrapNullable());
        }
    }
}

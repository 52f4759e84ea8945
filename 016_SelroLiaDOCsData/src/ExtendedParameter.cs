/*
 * Adds a Guid to a Parameter, and a generic subclass holds the value as a typed property for
 * serialization. CreateSerializableParameter picks the generic subclass that matches the stored
 * DynamicDataType. It copies the id, the Guid and the same DataValue instance into that subclass.
 * ToNonSerializableParameter goes back to the non-generic form. The text serializer writes the
 * Guid as an attribute after the base attributes. The generic form also writes a Value attribute
 * under a type-specific element name.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ExtendedParameter : Parameter
	{
		public ExtendedParameter()
			  : base()
		{
		}

		public ExtendedParameter(int parameterId, Guid parameterGuid, object value)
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
			// A missing or null value yields null instead of a typed parameter.
			if (DataValue == null || DataValue.IsNull())
			{
				return null;
			}
			switch (DataValue.Type)
			{
				case DynamicDataType.Int32:
				{
					return new ExtendedParameter<Int32> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.String:
				{
					return new ExtendedParameter<String> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.Guid:
				{
					return new ExtendedParameter<Guid> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.DateTime:
				{
					return new ExtendedParameter<DateTime> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				// Byte covers both single bytes and byte arrays; IsArray chooses Byte[] or Byte.
				case DynamicDataType.Byte:
				{
					return DataValue.IsArray
						   ? (ExtendedParameter)new ExtendedParameter<Byte[]> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue }
						   : new ExtendedParameter<Byte>   { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.Double:
				{
					return new ExtendedParameter<Double>  { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.Boolean:
				{
					return new ExtendedParameter<Boolean> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.Single:
				{
					return new ExtendedParameter<Single>  { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.Decimal:
				{
					return new ExtendedParameter<Decimal> { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.Int16:
				{
					return new ExtendedParameter<Int16>   { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				case DynamicDataType.Int64:
				{
					return new ExtendedParameter<long>    { ParameterId = ParameterId, ParameterGuid = ParameterGuid, DataValue = DataValue };
				}
				default:
				{
					// Other types build the generic type at run time from the runtime type of
					// Value. The cast holds because every ExtendedParameter<T> derives from
					// ExtendedParameter.
					var param = (ExtendedParameter)Activator.CreateInstance(typeof(ExtendedParameter<>).MakeGenericType(Value.GetType()));
					param.ParameterId   = ParameterId;
					param.ParameterGuid = ParameterGuid;
					param.DataValue     = DataValue;
					return param;
				}
			}
		}

		internal override Parameter ToNonSerializableParameter()
		{
			// The non-generic form already is the non-serializable one, so it returns itself, not
			// a copy.
			return this;
		}

		protected override string GetElementName()
		{
			return "ExtendedParameter";
		}

		protected override void SerializeCore(SelroLia.DOCs.Common.TextSerializers.TextDataWriter writer)
		{
			// Base attributes are written first, then the Guid; DeserializeCore reads the same
			// Guid attribute back.
			base.SerializeCore(writer);
			writer.WriteAttribute("Guid", ParameterGuid);
		}

		protected override void DeserializeCore(SelroLia.DOCs.Common.TextSerializers.TextDataReader reader)
		{
			base.DeserializeCore(reader);
			ParameterGuid = reader.ReadGuidAttribute("Guid");
		}
	}

	/// <summary>
	/// Typed form produced by CreateSerializableParameter; T decides the element name and the type
	/// of the Value attribute.
	/// </summary>
	public class ExtendedParameter<T> : ExtendedParameter
	{
		public ExtendedParameter()
			: base()
		{
		}

		public ExtendedParameter(int parameterId, Guid parameterGuid, T value)
			: base()
		{
			ParameterId   = parameterId;
			ParameterGuid = parameterGuid;

			SetDataValue(value);
		}

		[System.Xml.Serialization.XmlAttribute("Value")]
		public T TypedValue
		{
			get
			{
				// A null DataValue gives default(T). Otherwise the cast to DynamicData<T> throws
				// InvalidCastException if the stored data holds a different type.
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
			// DBNull is stored as a null DataValue rather than being wrapped.
			DataValue = value is DBNull ? null : DynamicData.Create<T>(value);
		}

		internal override Parameter ToNonSerializableParameter()
		{
			// Unwraps the value and builds a plain ExtendedParameter with the same id and Guid.
			return new ExtendedParameter(ParameterId, ParameterGuid, DataValue == null ? null : DataValue.UnwrapNullable());
		}

		protected override string GetElementName()
		{
			// Maps T to an element name, for example Byte[] to ExtBlob; types outside the list
			// fall back to the base name, ExtendedParameter.
			var type = typeof(T);
			if (type == typeof(Int32  ))
			{
				return "ExtInt32";
			}
			if (type == typeof(String ))
			{
				return "ExtString";
			}
			if (type == typeof(Guid   ))
			{
				return "ExtGuid";
			}
			if (type == typeof(DateTime))
			{
				return "ExtDateTime";
			}
			if (type == typeof(Byte   ))
			{
				return "ExtByte";
			}
			if (type == typeof(Double ))
			{
				return "ExtDouble";
			}
			if (type == typeof(Boolean))
			{
				return "ExtBoolean";
			}
			if (type == typeof(Single ))
			{
				return "ExtSingle";
			}
			if (type == typeof(Decimal))
			{
				return "ExtDecimal";
			}
			if (type == typeof(Int16  ))
			{
				return "ExtInt16";
			}
			if (type == typeof(long   ))
			{
				return "ExtInt64";
			}
			if (type == typeof(Byte[] ))
			{
				return "ExtBlob";
			}
			return base.GetElementName();
		}

		protected override void SerializeCore(SelroLia.DOCs.Common.TextSerializers.TextDataWriter writer)
		{
			base.SerializeCore(writer);
			writer.WriteForcedAttribute("Value", TypedValue);
		}

		protected override void DeserializeCore(SelroLia.DOCs.Common.TextSerializers.TextDataReader reader)
		{
			base.DeserializeCore(reader);
			// Reads Value as T and wraps it directly, without the DBNull check that SetDataValue
			// does.
			DataValue = DynamicData.Create(reader.ReadAttribute<T>("Value"));
		}
	}
}

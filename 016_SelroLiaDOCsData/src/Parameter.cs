/*
 * Holds one parameter value of an object: an id, the value wrapped in DynamicData, an optional
 * certificate Guid and a source type name. Encrypt and Decrypt turn the value into an
 * AES-encrypted string and back, using a key derived from an opened session certificate, with
 * SourceType carrying the original type across. CreateSerializableParameter picks the Parameter<T>
 * that matches the value's DynamicDataType for data contract serialization, and
 * ToNonSerializableParameter goes back to the untyped form. Serialize and Deserialize go through
 * the text serializers, and Parameter<T> adds a typed Value attribute and an element name for each
 * type.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.TextSerializers;
using Encryptor = SelroLia.DOCs.Common.Encryption.Encryptor;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    [KnownType(typeof(ExtendedParameter))]
    [KnownType(typeof(GeneratedParameter))]
    public class Parameter
    {
        public Parameter()
        {
        }

        public Parameter(int parameterId, object value)
        {
            ParameterId = parameterId;
            SetDataValue(value);
        }

        public Parameter(int parameterId, object value, Guid certificateGuid, string sourceType = null)
            : this(parameterId, value)
        {
            CertificateGuid = certificateGuid;
            SourceType = sourceType;
        }

        /// <summary>
        /// Stores an already wrapped DynamicData directly, without going through SetDataValue, and
        /// leaves SourceType null.
        /// </summary>
        internal Parameter(int parameterId, DynamicData dataValue, Guid certificateGuid)
        {
            ParameterId = parameterId;
            DataValue = dataValue;
            CertificateGuid = certificateGuid;
        }

        #region Свойства объекта

        /// <summary>Возвращает или задает идентификатор параметра.</summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("Id")]
        public virtual int ParameterId { get; set; }

        /// <summary>Возвращает или задает значение параметра.</summary>
        [XmlIgnore]
        public object Value
        {
            get { return DataValue?.GetWrappedValue(); }
            set { SetDataValue(value); }
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual DynamicData DataValue { get; set; }

        /// <summary>
        /// Encryption is marked only by a non-empty certificate Guid, not by the state of the
        /// value.
        /// </summary>
        [XmlIgnore]
        public bool Encrypted => CertificateGuid != Guid.Empty;

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual Guid CertificateGuid { get; set; }

        [Browsable(false)]
        [DefaultValue("")]
        [XmlAttribute]
        public string Cert
        {
            get
            {
                // Guid.Empty is written as an empty string, which matches the DefaultValue, so
                // XmlSerializer can leave the attribute out.
                return CertificateGuid != Guid.Empty ? CertificateGuid.ToString() : string.Empty;
            }
            set
            {
                // Text that does not parse leaves guid as Guid.Empty, which clears CertificateGuid
                // and so marks the parameter as not encrypted.
                Guid.TryParse(value, out var guid);

                CertificateGuid = guid;
            }
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [DefaultValue("")]
        [XmlAttribute("Type")]
        public virtual string SourceType { get; set; }

        private void SetDataValue(object value)
        {
            // A DynamicData is stored as it is, DBNull becomes null (no value), and anything else
            // is wrapped by DynamicData.Create.
            DataValue = value as DynamicData ?? (value is DBNull ? null : DynamicData.Create(value));
        }

        #endregion

        public override string ToString()
        {
            // Without a value this gives, for example, "5: NULL".
            return $"{ParameterId}: {Value ?? "NULL"}";
        }

        /// <summary>
        /// Шифрует значение параметра
        /// </summary>
        /// <param name="certificates">Список зашифрованных сессией сертификатов</param>
        public virtual void Encrypt(ICertificateSessionItems certificates)
        {
            // Nothing happens unless a certificate is set, there is a value and a certificate list
            // is passed in.
            if (Encrypted && Value != null && certificates != null)
            {
                var session = certificates.GetOpenedCertificate(CertificateGuid);
                if (session == null || session.IsReadOnly())
                {
                    // Пропускаем без значения (не помечаем как зашифрованный, тогда сервер ничего не сделает в таком случае)
                    SourceType = string.Empty;
                    Value = string.Empty;
                    return;
                }

                // Records the runtime type without the System prefix, so System.Int32 becomes
                // Int32 and System.Byte[] becomes Byte[]; Decrypt adds the prefix back.
                SourceType = Value.GetType().FullName.Replace("System.", "");
              
                // The key material is taken using the session's own certificate Guid as text.
                var certificateItem = session.Unprotect(session.CertificateGuid.ToString());
                if (certificateItem == null)
                {
                    SourceType = string.Empty;
                    Value = string.Empty;
                    return;
                }
                // Decrypt uses the same hash derivation, so both directions get the same AES
                // password from the certificate hash.
                var passwordHash = Encryptor.GetPasswordHash(certificateItem.Hash, 11);
                // The value is encrypted as text (Base64 for a byte array, ToString otherwise), so
                // the original type survives only through SourceType.
                Value = AESHelper.Encrypt(Value is byte[] bytes ? Convert.ToBase64String(bytes) : Value.ToString(), passwordHash);
            }
        }

        /// <summary>
        /// Расшифровка значения параметра
        /// </summary>
        /// <param name="certificates">Список сертификатов клиента</param>
        public virtual bool Decrypt(ICertificateSessionItems certificates)
        {
            // An encrypted parameter without SourceType cannot be decrypted. Encrypt leaves this
            // state when it skips a value, because it clears SourceType but keeps CertificateGuid.
            if (string.IsNullOrEmpty(SourceType) && Encrypted)
                return false;

            // With no SourceType and no certificate, with no value, or with no certificate list,
            // the parameter is left unchanged and the call counts as a success.
            if (!string.IsNullOrEmpty(SourceType) && Value != null && certificates != null)
            {
                CertificateSessionItem sessionUserCert = certificates.GetOpenedCertificate(CertificateGuid);
                if (sessionUserCert == null)
                {
                    Value = null;
                    return false;
                }

                // Restores the prefix that Encrypt removed, so Int32 becomes System.Int32 and
                // Byte[] becomes System.Byte[] for Type.GetType.
                if (SourceType.IndexOf("System.") < 0)
                    SourceType = "System." + SourceType;

                // Type.GetType returns null for a name it cannot resolve, and the decrypted text
                // is then kept as a string.
                var sourceType = Type.GetType(SourceType) ?? typeof(string);

                var certificateItem = sessionUserCert.Unprotect(sessionUserCert.CertificateGuid.ToString());
                if (certificateItem == null)
                {
                    Value = null;
                    return false;
                }

                var decrypted = AESHelper.Decrypt(
                    Value.ToString(),
                    Encryptor.GetPasswordHash(certificateItem.Hash, 11));

                // Byte arrays were encrypted as Base64 text, so they are decoded here; invalid
                // Base64 clears the value and the call fails.
                if (sourceType == typeof(byte[]))
                {
                    try
                    {
                        Value = Convert.FromBase64String(decrypted);
                    }
                    catch
                    {
                        Value = null;
                        return false;
                    }
                }
                else if (sourceType == typeof(Guid))
                {
                    // Guid is parsed separately because Convert.ChangeType cannot turn a string
                    // into a Guid; a bad Guid leaves Guid.Empty and the call fails.
                    if (Guid.TryParse(decrypted, out var guid))
                        Value = guid;
                    else
                    {
                        Value = Guid.Empty;
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        // Handles the IConvertible types, so "42" with System.Int32 gives 42; text
                        // that does not convert clears the value and the call fails.
                        Value = Convert.ChangeType(decrypted, sourceType);
                    }
                    catch
                    {
                        Value = null;
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual Parameter CreateSerializableParameter()
        {
            // True when DataValue is null or holds a null value; both cases become a NullParameter
            // that carries only the id.
            if (DataValue?.IsNull() != false)
                return new NullParameter(ParameterId);

            Parameter result;
            // Each listed DynamicDataType maps to the Parameter<T> of the matching CLR type; Byte
            // is split by IsArray into byte[] and byte.
            switch (DataValue.Type)
            {
                case DynamicDataType.Int32:
                    result = new Parameter<int>();
                    break;

                case DynamicDataType.String:
                    result = new Parameter<string>();
                    break;

                case DynamicDataType.Guid:
                    result = new Parameter<Guid>();
                    break;

                case DynamicDataType.DateTime:
                    result = new Parameter<DateTime>();
                    break;

                case DynamicDataType.Byte:
                    result = DataValue.IsArray ? new Parameter<byte[]>() : new Parameter<byte>() as Parameter;
                    break;

                case DynamicDataType.Double:
                    result = new Parameter<double>();
                    break;

                case DynamicDataType.Boolean:
                    result = new Parameter<bool>();
                    break;

                case DynamicDataType.Single:
                    result = new Parameter<float>();
                    break;

                case DynamicDataType.Decimal:
                    result = new Parameter<decimal>();
                    break;

                case DynamicDataType.Int16:
                    result = new Parameter<short>();
                    break;

                case DynamicDataType.Int64:
                    result = new Parameter<long>();
                    break;

                default:
                    // Any other type gets a Parameter<T> closed over the value's runtime type,
                    // built by reflection.
                    result = (Parameter)Activator.CreateInstance(typeof(Parameter<>).MakeGenericType(Value.GetType()));
                    break;
            }

            result.ParameterId = ParameterId;
            result.CertificateGuid = CertificateGuid;
            result.SourceType = SourceType;
            // The typed copy shares the same DynamicData instance, so its TypedValue reads the
            // value already stored here.
            result.DataValue = DataValue;
            return result;
        }

        internal virtual Parameter ToNonSerializableParameter()
        {
            // An untyped parameter is already in the non-serializable form, so it returns itself.
            return this;
        }

        #region TextSerializers
        public void Serialize(TextDataWriter writer)
        {
            // The element name comes from GetElementName, so typed subclasses write their type
            // name instead of Parameter.
            writer.WriteForcedStartObject(GetElementName());
            SerializeCore(writer);
            writer.WriteEndObject();
        }

        public void Deserialize(string name, TextDataReader reader)
        {
            // For JSON the attributes are read at the current position and the object is then
            // closed. For other formats, ReadForcedStartObject receives the name and
            // DeserializeCore, and ReadEndObject runs only when it returns true.
            if (reader.IsJson)
            {
                DeserializeCore(reader);
                reader.ReadEndObject();
                return;
            }

            if (reader.ReadForcedStartObject(name, () => DeserializeCore(reader)))
            {
                reader.ReadEndObject();
            }
        }

        protected virtual string GetElementName()
        {
            return nameof(Parameter);
        }

        protected virtual void SerializeCore(TextDataWriter writer)
        {
            // The names Id, Cert and Type match the XmlAttribute names on the properties and the
            // names that DeserializeCore reads back.
            writer.WriteForcedAttribute("Id", ParameterId);
            writer.WriteAttribute("Cert", CertificateGuid);
            writer.WriteAttribute("Type", SourceType);
        }

        protected virtual void DeserializeCore(TextDataReader reader)
        {
            ParameterId = reader.ReadIntAttribute("Id");
            CertificateGuid = reader.ReadGuidAttribute("Cert");
            SourceType = reader.ReadStringAttribute("Type");
        }
        #endregion
    }

    /// <summary>
    /// Typed form used for serialization: the value is exposed as T through TypedValue and is
    /// written as a Value attribute.
    /// </summary>
    public class Parameter<T> : Parameter
    {
        public Parameter()
        {
        }

        public Parameter(int parameterId, T value)
        {
            ParameterId = parameterId;
            SetDataValue(value);
        }

        public Parameter(int parameterId, T value, Guid certificateGuid, string sourceType = null)
            : this(parameterId, value)
        {
            CertificateGuid = certificateGuid;
            SourceType = sourceType;
        }

        [XmlAttribute("Value")]
        public T TypedValue
        {
            // Casts DataValue to DynamicData<T>; with no value it returns default(T), for example
            // 0 for int.
            get { return DataValue != null ? ((DynamicData<T>)DataValue).GetValue() : default(T); }
            set { SetDataValue(value); }
        }

        private void SetDataValue(T value)
        {
            // DBNull can only arrive here when T is object or DBNull, and it is stored as no
            // value.
            DataValue = !(value is DBNull) ? DynamicData.Create(value) : null;
        }

        internal override Parameter ToNonSerializableParameter()
        {
            // Rebuilds an untyped Parameter around the unwrapped DynamicData through the internal
            // constructor, keeping the id, certificate and SourceType.
            return new Parameter(ParameterId, DataValue?.UnwrapNullable(), CertificateGuid) { SourceType = SourceType };
        }

        #region TextSerializers
        protected override string GetElementName()
        {
            // The names follow the DynamicDataType names, except byte[], which is written as Blob;
            // any other T falls back to Parameter.
            var type = typeof(T);
            if (type == typeof(int))
                return "Int32";
            if (type == typeof(string))
                return "String";
            if (type == typeof(Guid))
                return "Guid";
            if (type == typeof(DateTime))
                return "DateTime";
            if (type == typeof(byte))
                return "Byte";
            if (type == typeof(double))
                return "Double";
            if (type == typeof(bool))
                return "Boolean";
            if (type == typeof(float))
                return "Single";
            if (type == typeof(decimal))
                return "Decimal";
            if (type == typeof(short))
                return "Int16";
            if (type == typeof(long))
                return "Int64";
            if (type == typeof(byte[]))
                return "Blob";
            return base.GetElementName();
        }

        protected override void SerializeCore(TextDataWriter writer)
        {
            base.SerializeCore(writer);
            // Value is added after the Id, Cert and Type attributes.
            writer.WriteForcedAttribute("Value", TypedValue);
        }

        protected override void DeserializeCore(TextDataReader reader)
        {
            base.DeserializeCore(reader);
            // DataValue is always replaced by a new DynamicData built from the value read as T.
            DataValue = DynamicData.Create(reader.ReadAttribute<T>("Value"));
        }
        #endregion
    }
}

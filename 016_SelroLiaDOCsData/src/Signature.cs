/*
 * Records a signature on an object and carries it through two serializers. The data contract sends
 * every field with Order 1 to 17. The XmlSerializer writes a smaller set as attributes: Key,
 * TypeId, the date as text, UserId, State, WorkflowId, Resolution, Actual, OnBehalfOf,
 * CredentialId and TypeGuid. It skips the names, the reference and object ids and the version.
 * DigitalSignature and SignedParameters have no XmlAttribute, so the XmlSerializer writes them as
 * child elements. SignatureCollection is a List of Signature that is sent as a collection
 * contract.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    [DebuggerDisplay("Signature: ReferenceId: {ReferenceId}; ObjectId: {Key.ToString()}; TypeId: {TypeId}")]
    public class Signature
    {
        #region Свойства
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int Key
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int TypeId
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual DateTime Date
        {
            get;
            set;
        }

        /// <summary>
        /// Date is sent in XML through this string. A default DateTime gives null, so the attribute
        /// is not written. Both ToString and TryParse use the current culture, and the default
        /// format has no fractional seconds. Text that does not parse gives a default DateTime.
        /// </summary>
        [XmlAttribute(AttributeName = "Date")]
        public string SerializableDate
        {
            get
            {
                return Date == default(DateTime) ? null : Date.ToString();
            }
            set
            {
                Date = DateTime.TryParse(value, out var result) ? result : default(DateTime);
            }
        }

        /// <summary>
        /// A UserId of 0 is left out of both the XML, through DefaultValue(0), and the contract.
        /// </summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        [DefaultValue(0), XmlAttribute]
        public virtual int UserId
        {
            get;
            set;
        }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual string UserName
        {
            get;
            set;
        }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int ReferenceId
        {
            get;
            set;
        }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int ObjectId
        {
            get;
            set;
        }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int ObjectVersion
        {
            get;
            set;
        }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual SignatureState State
        {
            get;
            set;
        }

        [DataMember(Order = 10, EmitDefaultValue = false)]
        [DefaultValue(0), XmlAttribute]
        public virtual int WorkflowId
        {
            get;
            set;
        }

        /// <summary>
        /// DefaultValue("") keeps an empty Resolution out of the XML, and a null string attribute
        /// is not written either.
        /// </summary>
        [DataMember(Order = 11, EmitDefaultValue = false)]
        [DefaultValue(""), XmlAttribute]
        public virtual string Resolution
        {
            get;
            set;
        }

        [DataMember(Order = 12, EmitDefaultValue = false)]
        [DefaultValue(true)]
        [XmlAttribute]
        public virtual bool Actual
        {
            get;
            set;
        }

        /// <summary>
        /// When it is set, the XmlSerializer writes the byte array as a base64 element.
        /// </summary>
        [DataMember(Order = 13, EmitDefaultValue = false)]
        [DefaultValue(null)]
        public virtual byte[] DigitalSignature
        {
            get;
            set;
        }

        [DataMember(Order = 14, EmitDefaultValue = false)]
        [DefaultValue(null)]
        public virtual string SignedParameters
        {
            get;
            set;
        }

        [DataMember(Order = 15, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [XmlAttribute]
        public virtual int OnBehalfOf
        {
            get;
            set;
        }

        [DataMember(Order = 16, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual string OnBehalfOfName
        {
            get;
            set;
        }

        [DataMember(Order = 17, EmitDefaultValue = false)]
        [DefaultValue(0), XmlAttribute]
        public virtual int CredentialId
        {
            get;
            set;
        }

        /// <summary>
        /// TypeGuid has no DataMember, so only the XML form carries it.
        /// </summary>
        [XmlAttribute]
        public Guid TypeGuid
        {
            get;
            set;
        }
        #endregion

        #region Методы

        /// <summary>
        /// Lists most fields, but leaves out DigitalSignature, SignedParameters and CredentialId.
        /// Date is formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Key={0}; TypeId={1}; TypeGuid={2}; Date={3}; ", Key, TypeId, TypeGuid, Date) +
                string.Format("UserId={0}; UserName={1}; ", UserId, UserName) +
                string.Format("OnBehalfOf={0}; OnBehalfOfName={1}; ", OnBehalfOf, OnBehalfOfName) +
                string.Format("ReferenceId={0}; ObjectId={1}; ObjectVersion={2}; ", ReferenceId, ObjectId, ObjectVersion) +
                string.Format("State={0}; WorkflowId={1}; ", State, WorkflowId) +
                string.Format("Resolution={0}; Actual={1};", Resolution, Actual);
        }
        #endregion
    }

    [CollectionDataContract]
    public class SignatureCollection : List<Signature>
    {
        #region Конструкторы

        public SignatureCollection()
            : base()
        {
        }
        public SignatureCollection(int capacity)
            : base(capacity)
        { }

        /// <summary>
        /// Copies the signatures from source into a new list. The items themselves are shared, not
        /// cloned.
        /// </summary>
        public SignatureCollection(IEnumerable<Signature> source)
            : base(source)
        {
        }

        #endregion
    }
}

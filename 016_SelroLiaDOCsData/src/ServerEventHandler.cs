/*
 * Holds the data for server event handlers: the handler definition, its save result, and its
 * conditions. The two serializers carry different forms. The data contract sends integer ids such
 * as Id, Reference, Object, ParameterId and LinkGroupId. The XmlSerializer ignores those ids and
 * writes Guid attributes instead, and ReferenceGuid, ObjectGuid, ParameterGuid and LinkGroupGuid
 * exist only in the XML form. EmitDefaultValue=false leaves zeros, nulls, false, empty Guids and
 * DateTime.MinValue out of the contract output.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class ServerEventHandler
    {
        /// <summary>
        /// A new handler starts with IsCommon set to true. The XmlSerializer runs this constructor,
        /// so a missing IsCommon attribute stays true. DataContractSerializer does not run
        /// constructors, so an IsCommon left out of the contract reads as false.
        /// </summary>
        public ServerEventHandler()
        {
            IsCommon = true;
        }

        #region Свойства

        /// <summary>
        /// The int Id is not written to XML, which identifies the handler by Guid only.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int Id
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual Guid Guid
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual string Name
        {
            get;
            set;
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual string Comment
        {
            get;
            set;
        }

        /// <summary>
        /// EventType and EventSource are plain ints whose meaning is not defined in this code.
        /// </summary>
        [DataMember(Order = 5, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int EventType
        {
            get;
            set;
        }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int EventSource
        {
            get;
            set;
        }

        /// <summary>
        /// Reference and Object appear only in the contract. In XML their place is taken by
        /// ReferenceGuid and ObjectGuid.
        /// </summary>
        [DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int Reference
        {
            get;
            set;
        }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int Object
        {
            get;
            set;
        }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual string ActionType
        {
            get;
            set;
        }

        /// <summary>
        /// ActionXml is one string attribute, so any XML markup inside it is escaped in the output
        /// rather than nested.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual string ActionXml
        {
            get;
            set;
        }

        [DataMember(Order = 11, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual bool Enabled
        {
            get;
            set;
        }

        [DataMember(Order = 12, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int UserId
        {
            get;
            set;
        }

        /// <summary>
        /// CreationDate is not written to XML, and a DateTime.MinValue is left out of the contract.
        /// </summary>
        [DataMember(Order = 13, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual DateTime CreationDate
        {
            get;
            set;
        }

        /// <summary>
        /// The conditions are written as a Conditions element holding one Condition element per
        /// entry. A null list is not written at all.
        /// </summary>
        [DataMember(Order = 14, EmitDefaultValue = false)]
        [XmlArray]
        [XmlArrayItem("Condition")]
        public virtual List<ServerEventHandlerCondition> Conditions
        {
            get;
            set;
        }

        [DataMember(Order = 15, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual string Filter
        {
            get;
            set;
        }

        /// <summary>
        /// ReferenceGuid has no DataMember, so the contract never carries it and it is only used by
        /// the XML form.
        /// </summary>
        [XmlAttribute]
        public Guid ReferenceGuid
        {
            get;
            set;
        }

        [XmlAttribute]
        public Guid ObjectGuid
        {
            get;
            set;
        }

        [DataMember(Order = 16, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual bool IsCommon
        {
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Holds the Id, Guid and CreationDate for one handler, the same identity fields that
    /// ServerEventHandler carries.
    /// </summary>
    [DataContract]
    public class ServerEventHandlerSaveResult
    {
        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int Id
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual Guid Guid
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual DateTime CreationDate
        {
            get;
            set;
        }

        #endregion
    }

    /// <summary>
    /// Holds one condition of a handler. ParameterId and LinkGroupId travel in the contract, while
    /// ParameterGuid and LinkGroupGuid travel only in XML.
    /// </summary>
    [DataContract]
    public class ServerEventHandlerCondition
    {
        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int ParameterId
        {
            get;
            set;
        }

        [XmlAttribute]
        public Guid ParameterGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Condition is an int code whose meaning is not defined here.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int Condition
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual string Value
        {
            get;
            set;
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual int LinkGroupId
        {
            get;
            set;
        }

        [XmlAttribute]
        public Guid LinkGroupGuid
        {
            get;
            set;
        }

        #endregion
    }
}

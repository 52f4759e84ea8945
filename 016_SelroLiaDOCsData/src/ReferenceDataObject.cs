/*
 * Holds one reference object's data and exposes it to two serializers: the data contract
 * serializer reads the ordered DataMember properties, and XmlSerializer reads the XML attributes
 * and arrays. State and Options each pack many flags into one value, and the bool properties read
 * or write single bits of them through bitwise operations. Several values also have a second,
 * XML-only form: dates and the logical object Guid as strings, and signatures and parameters as
 * wrapper lists. In XML, the Prototype bit of State and the DeletedInDesignContext bit of Options
 * are the only flag bits written.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Extensions;

#endregion

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[KnownType(typeof(LinkObject))]
	[XmlType("ReferenceObject")]
	public partial class ReferenceDataObject
	{
		#region Флаги

		/// <summary>
		/// Each member is a distinct power of two, so any subset can be combined in State and
		/// tested with HasFlag, as the IsPrototype, IsPartial and IsPrivateFolder wrappers do.
		/// </summary>
		[DataContract]
		[Flags]
		public enum States
		{
			[EnumMember]
			Normal = 0,
			[EnumMember]
			Error = 1,
			[EnumMember]
			Prototype = 2,
			[EnumMember]
			Partial = 4,
			[EnumMember]
			PrivateFolder = 8,
			[EnumMember]
			New = 16,
			[EnumMember]
			Modified = 32,
			[EnumMember]
			Deleted = 64,
			[EnumMember]
			IsPrimaryLinkDefined = 128,
			[EnumMember]
			ToBeMoved = 256,
			[EnumMember]
			HasFiles = 512,
			[EnumMember]
			ExtendedUploadInfo = 1024,
			[EnumMember]
			Clone = 2048,
			[EnumMember]
			Unactual = 4096,
			[EnumMember]
			AllUsers = 8192,
			/// <summary>The object is approved (loaded with the normal objects).</summary>
			[EnumMember]
			Approved = 16384,
			/// <summary>
			/// Load filter: the loaded objects already hold their base information (only the rest is sent).
			/// </summary>
			[EnumMember]
			BaseInfoLoaded = 32768,
			/// <summary>
			/// Load filter: objects deleted when their prototype is converted are loaded too.
			/// </summary>
			[EnumMember]
			DeleteOnConvertPrototype = 65536,
		}

		/// <summary>
		/// Bits of the Options property; the bool wrappers below each map to one member and go
		/// through GetOptionValue and SetOptionValue.
		/// </summary>
		[DataContract]
		[Flags]
		public enum ReferenceDataObjectOptions
		{
			[EnumMember]
			None = 0,
			[EnumMember]
			HasChildren = 1,
			[EnumMember]
			HasSubfolders = 2,
			[EnumMember]
			Deleted = 4,
			[EnumMember]
			IsActualVersion = 8,
			[EnumMember]
			IsActualRevision = 16,
			[EnumMember]
			DeletedInDesignContext = 32,
			[EnumMember]
			Reorder = 64
        }

		#endregion

		#region Поля

		/// <summary>
		/// Not a DataMember and ignored by XmlSerializer; XML reaches this same list through
		/// SerializedSignatures.
		/// </summary>
		[XmlIgnore]
		public List<Signature> Signatures { get; set; }

		/// <summary>
		/// Reorder, HasChildren, HasSubfolders and Deleted are views over single Options bits; with
		/// both them and Options excluded from XML, these bits travel only in the data contract
		/// Options member.
		/// </summary>
		[XmlIgnore]
		public bool Reorder
		{
			get
			{
				return GetOptionValue(ReferenceDataObjectOptions.Reorder);
			}
			set
			{
				SetOptionValue(ReferenceDataObjectOptions.Reorder, value);
			}
		}

		[XmlIgnore]
		public bool HasChildren
		{
			get
			{
				return GetOptionValue(ReferenceDataObjectOptions.HasChildren);
			}
			set
			{
				SetOptionValue(ReferenceDataObjectOptions.HasChildren, value);
			}
		}

		[XmlIgnore]
		public bool HasSubfolders
		{
			get
			{
				return GetOptionValue(ReferenceDataObjectOptions.HasSubfolders);
			}
			set
			{
				SetOptionValue(ReferenceDataObjectOptions.HasSubfolders, value);
			}
		}

		[XmlIgnore]
		public bool Deleted
		{
			get
			{
				return GetOptionValue(ReferenceDataObjectOptions.Deleted);
			}
			set
			{
				SetOptionValue(ReferenceDataObjectOptions.Deleted, value);
			}
		}

		/// <summary>
		/// Only flag of State that reaches XML, since State itself is XmlIgnore;
		/// DefaultValue(false) lets XmlSerializer omit the attribute when the bit is clear. The
		/// setter sets or clears just the Prototype bit and leaves the rest of State untouched.
		/// </summary>
		[DefaultValue(false)]
		[XmlAttribute]
		public bool IsPrototype
		{
			get
			{
				return State.HasFlag(States.Prototype);
			}
			set
			{
				if (value)
				{
					State |= States.Prototype;
				}
				else
				{
					State &= ~States.Prototype;
				}
			}
		}

		/// <summary>
		/// Same bit pattern as IsPrototype, but hidden from XML, so it survives only through the
		/// data contract State member.
		/// </summary>
		[XmlIgnore]
		public bool IsPartial
		{
			get
			{
				return State.HasFlag(States.Partial);
			}
			set
			{
				if (value)
				{
					State |= States.Partial;
				}
				else
				{
					State &= ~States.Partial;
				}
			}
		}

		[XmlIgnore]
		public bool IsPrivateFolder
		{
			get
			{
				return State.HasFlag(States.PrivateFolder);
			}
			set
			{
				if (value)
				{
					State |= States.PrivateFolder;
				}
				else
				{
					State &= ~States.PrivateFolder;
				}
			}
		}

		/// <summary>
		/// Neither a DataMember nor an XML member, so the value is not written by either
		/// serializer; the same holds for SkipAccessUpdate.
		/// </summary>
		[XmlIgnore]
		public int RootId { get; set; }

		[XmlIgnore]
		public bool IsActualVersion
		{
			get
			{
				return GetOptionValue(ReferenceDataObjectOptions.IsActualVersion);
			}
			set
			{
				SetOptionValue(ReferenceDataObjectOptions.IsActualVersion, value);
			}
		}

		[XmlIgnore]
		public bool IsActualRevision
		{
			get
			{
				return GetOptionValue(ReferenceDataObjectOptions.IsActualRevision);
			}
			set
			{
				SetOptionValue(ReferenceDataObjectOptions.IsActualRevision, value);
			}
		}

		[XmlIgnore]
		public bool SkipAccessUpdate { get; set; }

		/// <summary>
		/// True only when every bit of option is set; for the single-bit members used here that is
		/// a plain bit test, and passing None (0) always yields true.
		/// </summary>
		private bool GetOptionValue(ReferenceDataObjectOptions option)
		{
			return (Options & option) == option;
		}

		/// <summary>
		/// OR sets the bits and AND with the complement clears them, leaving other bits alone.
		/// Example: Options = HasChildren (1); setting Deleted (4) gives 5, then clearing
		/// HasChildren gives 4.
		/// </summary>
		private void SetOptionValue(ReferenceDataObjectOptions option, bool value)
		{
			if (value)
			{
				Options |= option;
			}
			else
			{
				Options &= ~option;
			}
		}

		#endregion

		#region Свойства XML-сериализации

		/// <summary>
		/// On every DataMember here, Order fixes the element order and EmitDefaultValue = false
		/// skips zero, null or default values; DefaultValue lets XmlSerializer skip an attribute
		/// equal to it.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlElement]
		public virtual GuidKey Key { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int GroupId { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int ClassId { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int ParentId { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[DefaultValue(SystemObjectType.NotSystem)]
		[XmlAttribute]
		public virtual SystemObjectType SystemType { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int Version { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int SourceVersion { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int AuthorId { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int Order { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int PrivateFolderOwnerId { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int ClientViewId { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual DateTime CreationDate { get; set; }

		[DataMember(Order = 13, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int EditorId { get; set; }

		/// <summary>
		/// Hidden from XML; the XML attribute named EditDate comes from SerializableEditDate.
		/// </summary>
		[DataMember(Order = 14, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual DateTime EditDate { get; set; }

		[XmlAttribute("EditDate")]
		public string SerializableEditDate
		{
			get
			{
				// A default DateTime gives null, so the attribute is omitted; other values are
				// written with DateTime.ToString in the current culture.
				return EditDate == new DateTime() ? null : EditDate.ToString();
			}
			set
			{
				// Parsed in the current culture; missing or unparsable text gives a default
				// DateTime, which the getter omits again on the next write.
				EditDate = DateTime.TryParse(value, out var dateTime) ? dateTime : new DateTime();
			}
		}

		[DataMember(Order = 15, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int StageId { get; set; }

		/// <summary>
		/// Options and State are both XmlIgnore, so their bits reach XML only through the
		/// IsPrototype and DeletedInDesignContext attributes.
		/// </summary>
		[DataMember(Order = 16, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual ReferenceDataObjectOptions Options { get; set; }

		[DataMember(Order = 17, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int MasterId { get; set; }

		[DataMember(Order = 18, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		[Obsolete]
		public virtual int LinkedObjectId { get; set; }

		[DataMember(Order = 19, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		[Obsolete]
		public virtual int LinkedObjectClassId { get; set; }

		[DataMember(Order = 20, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual States State { get; set; }

		/// <summary>
		/// Hidden from XML; SerializedParameters writes converted copies of these entries.
		/// </summary>
		[DataMember(Order = 21, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<Parameter> Parameters { get; set; }

		[XmlArray("Signatures")]
		[XmlArrayItem("Signature")]
		public List<Signature> SerializedSignatures { get { return Signatures; } set { Signatures = value; } }

		/// <summary>
		/// The element name selects the concrete type when reading and writing, e.g. an element
		/// named Int32 is a Parameter&lt;int&gt; and ExtString an ExtendedParameter&lt;string&gt;;
		/// a parameter type not listed here cannot be written or read in XML.
		/// </summary>
		[XmlArray("Parameters")]
		[XmlArrayItem("Int32", typeof(Parameter<int>))]
		[XmlArrayItem("String", typeof(Parameter<string>))]
		[XmlArrayItem("Guid", typeof(Parameter<Guid>))]
		[XmlArrayItem("DateTime", typeof(Parameter<DateTime>))]
		[XmlArrayItem("Byte", typeof(Parameter<byte>))]
		[XmlArrayItem("Double", typeof(Parameter<double>))]
		[XmlArrayItem("Boolean", typeof(Parameter<bool>))]
		[XmlArrayItem("Single", typeof(Parameter<float>))]
		[XmlArrayItem("Decimal", typeof(Parameter<decimal>))]
		[XmlArrayItem("Int16", typeof(Parameter<short>))]
		[XmlArrayItem("Int64", typeof(Parameter<long>))]
		[XmlArrayItem("Blob", typeof(Parameter<byte[]>))]
		[XmlArrayItem("Null", typeof(NullParameter))]
		[XmlArrayItem("ExtInt32", typeof(ExtendedParameter<int>))]
		[XmlArrayItem("ExtString", typeof(ExtendedParameter<string>))]
		[XmlArrayItem("ExtGuid", typeof(ExtendedParameter<Guid>))]
		[XmlArrayItem("ExtDateTime", typeof(ExtendedParameter<DateTime>))]
		[XmlArrayItem("ExtByte", typeof(ExtendedParameter<byte>))]
		[XmlArrayItem("ExtDouble", typeof(ExtendedParameter<double>))]
		[XmlArrayItem("ExtBoolean", typeof(ExtendedParameter<bool>))]
		[XmlArrayItem("ExtSingle", typeof(ExtendedParameter<float>))]
		[XmlArrayItem("ExtDecimal", typeof(ExtendedParameter<decimal>))]
		[XmlArrayItem("ExtInt16", typeof(ExtendedParameter<short>))]
		[XmlArrayItem("ExtInt64", typeof(ExtendedParameter<long>))]
		[XmlArrayItem("ExtBlob", typeof(ExtendedParameter<byte[]>))]
		public List<Parameter> SerializedParameters
		{
			get
			{
				// An empty list is returned as it is; otherwise each entry is converted into a new
				// list, so writing XML does not change Parameters.
				if (Parameters.Count == 0)
				{
					return Parameters;
				}

				var list = new List<Parameter>(Parameters.Count);

				foreach (var parameter in Parameters)
				{
					list.Add(parameter.CreateSerializableParameter());
				}

				return list;
			}
			// Deserialized entries are stored as read, i.e. in their serializable form, until
			// ConvertSerializableParametersToParameters replaces them.
			set { Parameters = value; }
		}

		[DataMember(Order = 22, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<HierarchyLinkData> ComplexHierarchyLinks { get; set; }

		[DataMember(Order = 23, EmitDefaultValue = false)]
		[XmlArray("Links")]
		[XmlArrayItem("GroupLinks")]
		public virtual List<GroupObjects<int>> Links { get; set; }

		[DataMember(Order = 24, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<GroupObjects<ObjectVersion>> DesktopLinks { get; set; }

		[DataMember(Order = 25, EmitDefaultValue = false)]
		[XmlArray("AnyReferenceLinks")]
		[XmlArrayItem("GroupLinks")]
		public virtual List<GroupObjects<AnyReferenceLink>> AnyReferenceLinks { get; set; }

		[DataMember(Order = 26, EmitDefaultValue = false)]
		[XmlArray("LinkedObjects")]
		[XmlArrayItem("GroupObjects")]
		public virtual List<GroupObjects<ReferenceDataObject>> LinkedObjects { get; set; }

		[DataMember(Order = 27, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<GroupObjects<int>> DeletedLinks { get; set; }

		[DataMember(Order = 28, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<GroupObjects<ObjectVersion>> DeletedDesktopLinks { get; set; }

		/// <summary>
		/// Hidden from XML; LogicalObjectGuidString carries it as text.
		/// </summary>
		[DataMember(Order = 29, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual Guid LogicalObjectGuid { get; set; }

		[Browsable(false)]
		[DefaultValue("")]
		[XmlAttribute("LogicalObjectGuid")]
		public string LogicalObjectGuidString
		{
			get
			{
				// Guid.Empty maps to the empty string, matching DefaultValue(""), so no attribute
				// is written.
				if (LogicalObjectGuid == Guid.Empty)
				{
					return string.Empty;
				}

				return LogicalObjectGuid.ToString();
			}

			set
			{
				// On failure TryParse sets guid to Guid.Empty, so missing or malformed text clears
				// the property rather than keeping the old value.
				Guid.TryParse(value, out var guid);
				LogicalObjectGuid = guid;
			}
		}

		[DataMember(Order = 30, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual string RevisionName { get; set; }

		[DataMember(Order = 31, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int OwnerId { get; set; }

		[DataMember(Order = 32, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int AccessLevel { get; set; }

		[DataMember(Order = 33, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual string LastRevisionName { get; set; }

		[DataMember(Order = 34, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual string ApplicabilityConditions { get; set; }

		[DataMember(Order = 35, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int OnBehalfOf { get; set; }

		[DataMember(Order = 36, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int CredentialId { get; set; }

		[DataMember(Order = 37, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual DateTime? StartDate { get; set; }

		/// <summary>
		/// Null StartDate writes no attribute; when read back, missing or unparsable text gives
		/// null rather than a default date. SerializableEndDate below follows the same rule.
		/// </summary>
		[XmlAttribute("StartDate")]
		public string SerializableStartDate
		{
			get
			{
				return StartDate.HasValue ? StartDate.ToString() : null;
			}
			set
			{
				StartDate = DateTime.TryParse(value, out var startDate) ? startDate : (DateTime?)null;
			}
		}

		[DataMember(Order = 38, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual DateTime? EndDate { get; set; }

		[XmlAttribute("EndDate")]
		public string SerializableEndDate
		{
			get
			{
				return EndDate.HasValue ? EndDate.ToString() : null;
			}
			set
			{
				EndDate = DateTime.TryParse(value, out var endDate) ? endDate : (DateTime?)null;
			}
		}

		/// <summary>
		/// Like MasterServerId and InstanceGroupGuid below, this value is XmlIgnore and travels
		/// only through the data contract.
		/// </summary>
		[DataMember(Order = 39, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual Guid PrevLogicalObjectGuid { get; set; }

		[DataMember(Order = 40, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual string SourceRevisionName { get; set; }

		[DataMember(Order = 41, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int DesignContextId { get; set; }

		[DataMember(Order = 42, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int OriginalId { get; set; }

		/// <summary>
		/// Exposes one Options bit as an XML attribute; it has no DataMember because the Options
		/// member already carries the bit in the data contract.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool DeletedInDesignContext
		{
			get
			{
				return GetOptionValue(ReferenceDataObjectOptions.DeletedInDesignContext);
			}
			set
			{
				SetOptionValue(ReferenceDataObjectOptions.DeletedInDesignContext, value);
			}
		}

		[DataMember(Order = 43, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int ConflictWithOriginal { get; set; }

		[DataMember(Order = 44, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual DateTime StageEditDate { get; set; }

		[XmlAttribute("StageEditDate")]
		public string SerializableStageEditDate
		{
			// DateTime.MinValue is the empty marker here, the same value as new DateTime() used
			// for EditDate.
			get { return StageEditDate == DateTime.MinValue ? null : StageEditDate.ToString(); }
			set { StageEditDate = DateTime.TryParse(value, out var dateTime) ? dateTime : DateTime.MinValue; }
		}

		[DataMember(Order = 45, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int MasterServerId { get; set; }

		[DataMember(Order = 46, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(false)]
		public virtual bool IsRevisionsContainer { get; set; }

		[DataMember(Order = 47, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int StructureTypeId { get; set; }

		[DataMember(Order = 48, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual Guid InstanceGroupGuid { get; set; }

		[DataMember(Order = 49, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(null)]
		public virtual List<Guid> InstanceObjectHierarchyLinksPath { get; set; }

		[DataMember(Order = 50, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(null)]
		public virtual string InstanceSequenceNumbers { get; set; }

		[DataMember(Order = 51, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(false)]
		public virtual bool IsStandaloneProduct { get; set; }

		[DataMember(Order = 52, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int InstanceMappingType { get; set; }

		#endregion
	}
}

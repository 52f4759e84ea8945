using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// The properties of a parameter group that the server's gateways read from and write to the
	/// ParameterGroups table (the members of <see cref="ParameterGroupProperties"/>), and the
	/// events, handlers and signature types loaded with the group.
	/// </summary>
	public partial class ParameterGroup
	{
		[DataMember(Order = 31, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool LogData { get; set; }

		[DataMember(Order = 32, EmitDefaultValue = false)]
		public virtual byte[] Icon { get; set; }

		[DataMember(Order = 33, EmitDefaultValue = false)]
		public virtual string ObjectFormat { get; set; }

		[DataMember(Order = 34, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual ParameterGroupVisibility Visibility { get; set; }

		[DataMember(Order = 35, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsRecycleBin { get; set; }

		[DataMember(Order = 36, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsPrototype { get; set; }

		[DataMember(Order = 37, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsOwner { get; set; }

		[DataMember(Order = 38, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsStages { get; set; }

		[DataMember(Order = 39, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsRevisions { get; set; }

		[DataMember(Order = 40, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsMandatoryAccess { get; set; }

		[DataMember(Order = 41, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsObjectsInstances { get; set; }

		/// <summary>
		/// True for the instances reference made for a reference that supports object instances.
		/// </summary>
		[DataMember(Order = 42, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool IsObjectsInstancesImpl { get; set; }

		[DataMember(Order = 43, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int SchemeId { get; set; }

		[DataMember(Order = 44, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int DefaultStageId { get; set; }

		[DataMember(Order = 45, EmitDefaultValue = false)]
		public virtual string SelectionPath { get; set; }

		[DataMember(Order = 46, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool CanChangeClass { get; set; }

		[DataMember(Order = 47, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsEncryption { get; set; }

		[DataMember(Order = 48, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid RevisionNamingRuleGuid { get; set; }

		[DataMember(Order = 49, EmitDefaultValue = false)]
		public virtual string SearchQueryLinkFilter { get; set; }

		[DataMember(Order = 50, EmitDefaultValue = false)]
		public virtual string SearchQueryLinkPathToFilter { get; set; }

		[DataMember(Order = 51, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid ConfiguratorGuid { get; set; }

		[DataMember(Order = 52, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsActivityDates { get; set; }

		[DataMember(Order = 53, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsApplicability { get; set; }

		[DataMember(Order = 54, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual LinkRequired LinkRequired { get; set; }

		[DataMember(Order = 55, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool DoubleDirectionLink { get; set; }

		[DataMember(Order = 56, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool IsAsymmetricLink { get; set; }

		[DataMember(Order = 57, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int UniqueIndexId { get; set; }

		[DataMember(Order = 58, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int DefaultAccessLevel { get; set; }

		/// <summary>
		/// The access group of the author of a new object, by Guid (for export and import);
		/// <see cref="AuthorAccessGroupId"/> is its id in this database.
		/// </summary>
		[DataMember(Order = 59, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid AuthorAccessGroup { get; set; }

		[DataMember(Order = 60, EmitDefaultValue = false)]
		public virtual string SigningParametersData { get; set; }

		/// <summary>
		/// The event handlers of the group; null when not loaded.
		/// </summary>
		[DataMember(Order = 61, EmitDefaultValue = false)]
		public virtual List<ParameterGroupEventHandler> EventHandlers { get; set; }

		/// <summary>
		/// The user events of the group; null when not loaded.
		/// </summary>
		[DataMember(Order = 62, EmitDefaultValue = false)]
		public virtual List<ParameterGroupEvent> UserEvents { get; set; }

		/// <summary>
		/// The signature types of the group; null when not loaded.
		/// </summary>
		[DataMember(Order = 63, EmitDefaultValue = false)]
		public virtual List<SignatureType> SignatureTypes { get; set; }

		/// <summary>
		/// The ids of the signature types, where only the ids are sent; null when not known.
		/// </summary>
		[DataMember(Order = 64, EmitDefaultValue = false)]
		public virtual List<int> SignatureTypeIds { get; set; }

		/// <summary>
		/// Copies the properties of this part (for the copy constructor); the lists are copied, not shared.
		/// </summary>
		private void CopyProperties(ParameterGroup group)
		{
			LogData = group.LogData;
			Icon = group.Icon;
			ObjectFormat = group.ObjectFormat;
			Visibility = group.Visibility;
			SupportsRecycleBin = group.SupportsRecycleBin;
			SupportsPrototype = group.SupportsPrototype;
			SupportsOwner = group.SupportsOwner;
			SupportsStages = group.SupportsStages;
			SupportsRevisions = group.SupportsRevisions;
			SupportsMandatoryAccess = group.SupportsMandatoryAccess;
			SupportsObjectsInstances = group.SupportsObjectsInstances;
			IsObjectsInstancesImpl = group.IsObjectsInstancesImpl;
			SchemeId = group.SchemeId;
			DefaultStageId = group.DefaultStageId;
			SelectionPath = group.SelectionPath;
			CanChangeClass = group.CanChangeClass;
			SupportsEncryption = group.SupportsEncryption;
			RevisionNamingRuleGuid = group.RevisionNamingRuleGuid;
			SearchQueryLinkFilter = group.SearchQueryLinkFilter;
			SearchQueryLinkPathToFilter = group.SearchQueryLinkPathToFilter;
			ConfiguratorGuid = group.ConfiguratorGuid;
			SupportsActivityDates = group.SupportsActivityDates;
			SupportsApplicability = group.SupportsApplicability;
			LinkRequired = group.LinkRequired;
			DoubleDirectionLink = group.DoubleDirectionLink;
			IsAsymmetricLink = group.IsAsymmetricLink;
			UniqueIndexId = group.UniqueIndexId;
			DefaultAccessLevel = group.DefaultAccessLevel;
			AuthorAccessGroup = group.AuthorAccessGroup;
			SigningParametersData = group.SigningParametersData;
			EventHandlers = group.EventHandlers == null ? null : new List<ParameterGroupEventHandler>(group.EventHandlers);
			UserEvents = group.UserEvents == null ? null : new List<ParameterGroupEvent>(group.UserEvents);
			SignatureTypes = group.SignatureTypes == null ? null : new List<SignatureType>(group.SignatureTypes);
			SignatureTypeIds = group.SignatureTypeIds == null ? null : new List<int>(group.SignatureTypeIds);
		}

		/// <summary>
		/// True when access rights are checked in the group (its CheckAccess mode is not Disabled).
		/// </summary>
		public bool IsAccessEnabled() => CheckAccess != (int)AccessRightsMode.Disabled;
	}
}

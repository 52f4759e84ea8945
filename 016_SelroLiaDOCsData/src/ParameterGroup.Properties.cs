using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// More properties of a parameter group that the server's gateways read from and write to the
	/// ParameterGroups table (members of <see cref="ParameterGroupProperties"/>), the object-instances
	/// structure the group belongs to, and the events, handlers and signature types loaded with it.
	/// </summary>
	public partial class ParameterGroup
	{
		[DataMember(Order = 49, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsMandatoryAccess { get; set; }

		[DataMember(Order = 50, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsObjectsInstances { get; set; }

		/// <summary>
		/// True for the instances reference made for a reference that supports object instances.
		/// </summary>
		[DataMember(Order = 51, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool IsObjectsInstancesImpl { get; set; }

		/// <summary>
		/// The groups and links of the object-instances structure this group belongs to (as master
		/// or as instances reference); null when not loaded or the group has none.
		/// </summary>
		[DataMember(Order = 52, EmitDefaultValue = false)]
		public virtual ObjectsInstancesData ObjectsInstancesData { get; set; }

		[DataMember(Order = 53, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsEncryption { get; set; }

		[DataMember(Order = 54, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid RevisionNamingRuleGuid { get; set; }

		[DataMember(Order = 55, EmitDefaultValue = false)]
		public virtual string SearchQueryLinkFilter { get; set; }

		[DataMember(Order = 56, EmitDefaultValue = false)]
		public virtual string SearchQueryLinkPathToFilter { get; set; }

		[DataMember(Order = 57, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid ConfiguratorGuid { get; set; }

		[DataMember(Order = 58, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool IsAsymmetricLink { get; set; }

		[DataMember(Order = 59, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int DefaultAccessLevel { get; set; }

		/// <summary>
		/// The access group of the author of a new object, by Guid (for export and import);
		/// <see cref="AuthorAccessGroupId"/> is its id in this database.
		/// </summary>
		[DataMember(Order = 60, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid AuthorAccessGroup { get; set; }

		[DataMember(Order = 61, EmitDefaultValue = false)]
		public virtual string SigningParametersData { get; set; }

		/// <summary>
		/// The event handlers of the group; null when not loaded.
		/// </summary>
		[DataMember(Order = 62, EmitDefaultValue = false)]
		public virtual List<ParameterGroupEventHandler> EventHandlers { get; set; }

		/// <summary>
		/// The user events of the group; null when not loaded.
		/// </summary>
		[DataMember(Order = 63, EmitDefaultValue = false)]
		public virtual List<ParameterGroupEvent> UserEvents { get; set; }

		/// <summary>
		/// The signature types of the group; null when not loaded.
		/// </summary>
		[DataMember(Order = 64, EmitDefaultValue = false)]
		public virtual List<SignatureType> SignatureTypes { get; set; }

		/// <summary>
		/// The ids of the signature types, where only the ids are sent; null when not known.
		/// </summary>
		[DataMember(Order = 65, EmitDefaultValue = false)]
		public virtual List<int> SignatureTypeIds { get; set; }

		/// <summary>
		/// True when access rights are checked in the group (its CheckAccess mode is not Disabled).
		/// </summary>
		public bool IsAccessEnabled() => CheckAccess != (int)AccessRightsMode.Disabled;

		/// <summary>
		/// Copies the properties of this part (for <see cref="Assign"/>); the lists are copied, the
		/// object-instances data is shared (the master and the instances group share one).
		/// </summary>
		private void CopyProperties(ParameterGroup group)
		{
			SupportsMandatoryAccess = group.SupportsMandatoryAccess;
			SupportsObjectsInstances = group.SupportsObjectsInstances;
			IsObjectsInstancesImpl = group.IsObjectsInstancesImpl;
			ObjectsInstancesData = group.ObjectsInstancesData;
			SupportsEncryption = group.SupportsEncryption;
			RevisionNamingRuleGuid = group.RevisionNamingRuleGuid;
			SearchQueryLinkFilter = group.SearchQueryLinkFilter;
			SearchQueryLinkPathToFilter = group.SearchQueryLinkPathToFilter;
			ConfiguratorGuid = group.ConfiguratorGuid;
			IsAsymmetricLink = group.IsAsymmetricLink;
			DefaultAccessLevel = group.DefaultAccessLevel;
			AuthorAccessGroup = group.AuthorAccessGroup;
			SigningParametersData = group.SigningParametersData;
			EventHandlers = group.EventHandlers == null ? null : new List<ParameterGroupEventHandler>(group.EventHandlers);
			UserEvents = group.UserEvents == null ? null : new List<ParameterGroupEvent>(group.UserEvents);
			SignatureTypes = group.SignatureTypes == null ? null : new List<SignatureType>(group.SignatureTypes);
			SignatureTypeIds = group.SignatureTypeIds == null ? null : new List<int>(group.SignatureTypeIds);
		}
	}
}

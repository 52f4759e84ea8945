using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// The settings of a group that the server reads from and writes to the parameter groups
	/// table (ParameterGroupsGateway), the data loaded beside them (signature types, events,
	/// objects instances, extended parameters storage) and what follows from them.
	/// </summary>
	public partial class ParameterGroup
	{
		/// <summary>
		/// Prefix of the table name given to a group whose caption yields no name.
		/// </summary>
		public const string TableNamePrefix = "Table_";

		/// <summary>
		/// Prefix of the table name of a link group whose caption yields no name.
		/// </summary>
		public const string LinkTableNamePrefix = "Link_";

		/// <summary>
		/// Prefix of the table name of a hierarchy table whose caption yields no name.
		/// </summary>
		public const string HierarchyTableNamePrefix = "Hierarchy_";

		[DataMember(Order = 30, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(ParameterGroupVisibility.Invisible)]
		public virtual ParameterGroupVisibility Visibility { get; set; }

		/// <summary>
		/// Changes of the objects are written to the data log (table LogDataTableName).
		/// </summary>
		[DataMember(Order = 31, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool LogData { get; set; }

		/// <summary>
		/// Table of the data log of a reference; empty until the log table is made.
		/// </summary>
		[DataMember(Order = 32, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual string LogDataTableName { get; set; }

		[DataMember(Order = 33, EmitDefaultValue = false)]
		public virtual byte[] Icon { get; set; }

		/// <summary>
		/// Format of the object's name built from its parameters.
		/// </summary>
		[DataMember(Order = 34, EmitDefaultValue = false)]
		public virtual string ObjectFormat { get; set; }

		/// <summary>
		/// Deleted objects go to the recycle bin first.
		/// </summary>
		[DataMember(Order = 35, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsRecycleBin { get; set; }

		/// <summary>
		/// Objects can be made from prototypes.
		/// </summary>
		[DataMember(Order = 36, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsPrototype { get; set; }

		/// <summary>
		/// Objects have an owner (OwnerID column).
		/// </summary>
		[DataMember(Order = 37, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsOwner { get; set; }

		/// <summary>
		/// Objects pass through the stages of a scheme (SchemeId, DefaultStageId).
		/// </summary>
		[DataMember(Order = 38, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsStages { get; set; }

		/// <summary>
		/// Objects have revisions (version number column).
		/// </summary>
		[DataMember(Order = 39, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsRevisions { get; set; }

		/// <summary>
		/// The group holds extended parameters (values in the extended values tables).
		/// </summary>
		[DataMember(Order = 40, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsExtendedParameters { get; set; }

		/// <summary>
		/// Objects carry a mandatory access level (DefaultAccessLevel for new ones).
		/// </summary>
		[DataMember(Order = 41, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsMandatoryAccess { get; set; }

		/// <summary>
		/// The reference is the master of an objects instances pair: its objects have instances
		/// in another reference (ObjectsInstancesData).
		/// </summary>
		[DataMember(Order = 42, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsObjectsInstances { get; set; }

		/// <summary>
		/// The reference holds the instances of another reference's objects.
		/// </summary>
		[DataMember(Order = 43, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool IsObjectsInstancesImpl { get; set; }

		/// <summary>
		/// Parameters of the group may be encrypted.
		/// </summary>
		[DataMember(Order = 44, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsEncryption { get; set; }

		/// <summary>
		/// Objects have begin and end dates of activity.
		/// </summary>
		[DataMember(Order = 45, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsActivityDates { get; set; }

		/// <summary>
		/// Objects have applicability settings.
		/// </summary>
		[DataMember(Order = 46, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsApplicability { get; set; }

		/// <summary>
		/// Users may change the class of an object.
		/// </summary>
		[DataMember(Order = 47, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool CanChangeClass { get; set; }

		/// <summary>
		/// A link shown from both of its sides as the same link.
		/// </summary>
		[DataMember(Order = 48, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool DoubleDirectionLink { get; set; }

		/// <summary>
		/// A link whose rows have a direction (Direction and IsDeleted columns of the link table).
		/// </summary>
		[DataMember(Order = 49, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool IsAsymmetricLink { get; set; }

		[DataMember(Order = 50, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid RevisionNamingRuleGuid { get; set; }

		[DataMember(Order = 51, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid ConfiguratorGuid { get; set; }

		/// <summary>
		/// Unique index that identifies the objects.
		/// </summary>
		[DataMember(Order = 52, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int UniqueIndexId { get; set; }

		/// <summary>
		/// Stage scheme of the objects.
		/// </summary>
		[DataMember(Order = 53, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int SchemeId { get; set; }

		/// <summary>
		/// Stage given to new objects.
		/// </summary>
		[DataMember(Order = 54, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int DefaultStageId { get; set; }

		/// <summary>
		/// Mandatory access level given to new objects.
		/// </summary>
		[DataMember(Order = 55, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int DefaultAccessLevel { get; set; }

		[DataMember(Order = 56, EmitDefaultValue = false)]
		public virtual string SelectionPath { get; set; }

		[DataMember(Order = 57, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(LinkRequired.NotRequired)]
		public virtual LinkRequired LinkRequired { get; set; }

		/// <summary>
		/// Filter of a search query link.
		/// </summary>
		[DataMember(Order = 58, EmitDefaultValue = false)]
		public virtual string SearchQueryLinkFilter { get; set; }

		[DataMember(Order = 59, EmitDefaultValue = false)]
		public virtual string SearchQueryLinkPathToFilter { get; set; }

		/// <summary>
		/// Guid of the access group given to an object's author (AuthorAccessGroupId is resolved
		/// from it when it is 0, e.g. after an import).
		/// </summary>
		[DataMember(Order = 60, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid AuthorAccessGroup { get; set; }

		/// <summary>
		/// The table name was made from the caption, not given.
		/// </summary>
		[DataMember(Order = 61, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual bool TableNameGenerated { get; set; }

		/// <summary>
		/// Settings of signing the objects.
		/// </summary>
		[DataMember(Order = 62, EmitDefaultValue = false)]
		public virtual string SigningParametersData { get; set; }

		/// <summary>
		/// Signature types of the group; null when they were not loaded.
		/// </summary>
		[DataMember(Order = 63, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<SignatureType> SignatureTypes { get; set; }

		/// <summary>
		/// Ids of the group's own signature types; null when every type applies.
		/// </summary>
		[DataMember(Order = 64, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<int> SignatureTypeIds { get; set; }

		/// <summary>
		/// The objects instances pair of the group; null when it was not loaded.
		/// </summary>
		[DataMember(Order = 65, EmitDefaultValue = false)]
		public virtual ObjectsInstancesData ObjectsInstancesData { get; set; }

		/// <summary>
		/// Storage of the extended parameter values; null for the default storage.
		/// </summary>
		[DataMember(Order = 66, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual ExtendedParametersStorage ExtendedParametersStorage { get; set; }

		/// <summary>
		/// User events of the group; null when they were not loaded.
		/// </summary>
		[DataMember(Order = 67, EmitDefaultValue = false)]
		public virtual List<ParameterGroupEvent> UserEvents { get; set; }

		/// <summary>
		/// Event handlers of the group; null when they were not loaded.
		/// </summary>
		[DataMember(Order = 68, EmitDefaultValue = false)]
		public virtual List<ParameterGroupEventHandler> EventHandlers { get; set; }

		/// <summary>
		/// Objects of the reference are synchronised with the nomenclature.
		/// </summary>
		[DataMember(Order = 69, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsNomenclature { get; set; }

		/// <summary>
		/// A link group shown from its slave side (master and slave exchanged).
		/// </summary>
		[XmlIgnore]
		public virtual bool Swapped { get; set; }

		/// <summary>
		/// Атрибуты XML, не сопоставленные свойствам (settings written as raw attributes by old
		/// export files).
		/// </summary>
		[XmlAnyAttribute]
		public XmlAttribute[] XAttributes { get; set; }

		/// <summary>
		/// A one-to-many table: a list of objects kept inside each object of the reference
		/// (rows refer to their owner by ParentId).
		/// </summary>
		[XmlIgnore]
		public bool IsObjectsList => GroupType == ParameterGroupType.TableOneToMany;

		/// <summary>
		/// A link where a master object links to one slave object at most.
		/// </summary>
		[XmlIgnore]
		public bool IsLinkToOne => IsLink && (LinkType == LinkType.ManyToOne || LinkType == LinkType.OneToOne);

		/// <summary>
		/// A link where a slave object is linked from one master object at most.
		/// </summary>
		[XmlIgnore]
		public bool IsLinkFromOne => IsLink && (LinkType == LinkType.OneToMany || LinkType == LinkType.OneToOne);

		/// <summary>
		/// A link with a "one" side, whose rows must be checked against that limit.
		/// </summary>
		[XmlIgnore]
		public bool IsLinkLimited => IsLinkToOne || IsLinkFromOne;

		/// <summary>
		/// A link kept in its own link table between two references (not an any-reference or a
		/// search query link).
		/// </summary>
		[XmlIgnore]
		public bool IsPlainLink
		{
			get
			{
				if (!IsLink)
					return false;

				switch (LinkType)
				{
					case LinkType.ManyToMany:
					case LinkType.OneToMany:
					case LinkType.OneToOne:
					case LinkType.ManyToOne:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// A link that misses one of its groups: no master group, or no slave group where the link
		/// needs one (any-reference and search query links have none).
		/// </summary>
		[XmlIgnore]
		public bool IsCorruptedLink
		{
			get
			{
				if (!IsLink)
					return false;

				if (MasterGroupId <= 0)
					return true;

				return SlaveGroupId <= 0 && LinkType != LinkType.AnyReference && LinkType != LinkType.SearchQuery;
			}
		}

		/// <summary>
		/// Table name used when the caption yields none: the prefix of the group's kind and its id.
		/// </summary>
		[XmlIgnore]
		public string DefaultTableName => GetTableNamePrefix() + Key.Id;

		/// <summary>
		/// Access rights are checked for the objects (the access bit of CheckAccess is set).
		/// </summary>
		public bool IsAccessEnabled() => AccessRightsHelper.CheckAccess(CheckAccess);

		public bool IsAccessDisabled() => !IsAccessEnabled();

		public string GetCaption()
		{
			if (string.IsNullOrEmpty(Caption))
				return TableName;

			// A link stores both names as "master<->slave" (the client's LinkGroupBuilder); a
			// swapped group is the link seen from its slave, so it is named by the second part.
			if (GroupType == ParameterGroupType.Link && SplitLinkCaption() is string[] names)
				return Swapped ? names[1] : names[0];

			return Caption;
		}

		/// <summary>
		/// The name of a link as seen from its other side; empty when the link has one name only.
		/// </summary>
		public string GetSecondCaption()
		{
			if (SplitLinkCaption() is string[] names)
				return Swapped ? names[0] : names[1];

			return string.Empty;
		}

		/// <summary>
		/// Trims the caption, and each name of a link's "master&lt;-&gt;slave" caption.
		/// </summary>
		public void NormalizeCaption()
		{
			if (Caption == null)
				return;

			Caption = SplitLinkCaption() is string[] names
				? names[0].Trim() + LinkCaptionSeparator + names[1].Trim()
				: Caption.Trim();
		}

		private string[] SplitLinkCaption()
		{
			int separator = Caption?.IndexOf(LinkCaptionSeparator, StringComparison.Ordinal) ?? -1;

			return separator < 0 ? null : new[] { Caption.Substring(0, separator), Caption.Substring(separator + LinkCaptionSeparator.Length) };
		}

		private const string LinkCaptionSeparator = "<->";

		public string GetTableNamePrefix()
		{
			switch (GroupType)
			{
				case ParameterGroupType.Link:
					return LinkTableNamePrefix;
				case ParameterGroupType.HierarchyTable:
					return HierarchyTableNamePrefix;
				default:
					return TableNamePrefix;
			}
		}

		/// <summary>
		/// The index of the group with the given id; null when it is not there or the indexes were
		/// not loaded.
		/// </summary>
		public Index FindIndex(int indexId) => Indexes?.FirstOrDefault(index => index.Key != null && index.Key.Id == indexId);

		/// <summary>
		/// The hierarchy of a reference's objects is fixed once the reference exists; other groups
		/// follow their reference.
		/// </summary>
		public bool CanChangeHierarchyType(ParameterGroupHierarchyType hierarchyType) =>
			hierarchyType == HierarchyType || GroupType != ParameterGroupType.Reference;

		/// <summary>
		/// The cardinality of a link as seen from the side the group is shown from: a swapped
		/// link reads one-to-many as many-to-one and back.
		/// </summary>
		public LinkType GetLinkType()
		{
			if (!Swapped)
				return LinkType;

			switch (LinkType)
			{
				case LinkType.OneToMany:
					return LinkType.ManyToOne;
				case LinkType.ManyToOne:
					return LinkType.OneToMany;
				default:
					return LinkType;
			}
		}

		/// <summary>
		/// Sets the cardinality as seen from the side the group is shown from (see GetLinkType).
		/// </summary>
		public void SetLinkType(LinkType linkType)
		{
			if (Swapped && linkType == LinkType.OneToMany)
				linkType = LinkType.ManyToOne;
			else if (Swapped && linkType == LinkType.ManyToOne)
				linkType = LinkType.OneToMany;

			LinkType = linkType;
		}

		/// <summary>
		/// Sets where the link is shown, as seen from the side the group is shown from.
		/// </summary>
		public void SetLinkVisibility(LinkVisibility linkVisibility)
		{
			if (Swapped && linkVisibility == LinkVisibility.MasterOnly)
				linkVisibility = LinkVisibility.SlaveOnly;
			else if (Swapped && linkVisibility == LinkVisibility.SlaveOnly)
				linkVisibility = LinkVisibility.MasterOnly;

			LinkVisibility = linkVisibility;
		}

		/// <summary>
		/// Sets where the link is required, as seen from the side the group is shown from.
		/// </summary>
		public void SetLinkRequired(LinkRequired linkRequired)
		{
			if (Swapped && linkRequired == LinkRequired.MasterOnly)
				linkRequired = LinkRequired.SlaveOnly;
			else if (Swapped && linkRequired == LinkRequired.SlaveOnly)
				linkRequired = LinkRequired.MasterOnly;

			LinkRequired = linkRequired;
		}

		/// <summary>
		/// Where the link is shown, as seen from the side the group is shown from: a swapped link
		/// reads master-only as slave-only and back.
		/// </summary>
		public LinkVisibility GetLinkVisibility()
		{
			if (!Swapped)
				return LinkVisibility;

			switch (LinkVisibility)
			{
				case LinkVisibility.MasterOnly:
					return LinkVisibility.SlaveOnly;
				case LinkVisibility.SlaveOnly:
					return LinkVisibility.MasterOnly;
				default:
					return LinkVisibility;
			}
		}

		/// <summary>
		/// Where the link is required, as seen from the side the group is shown from.
		/// </summary>
		public LinkRequired GetLinkRequired()
		{
			if (!Swapped)
				return LinkRequired;

			switch (LinkRequired)
			{
				case LinkRequired.MasterOnly:
					return LinkRequired.SlaveOnly;
				case LinkRequired.SlaveOnly:
					return LinkRequired.MasterOnly;
				default:
					return LinkRequired;
			}
		}

		/// <summary>
		/// First import pass, before the group is saved: registers the group in the context and
		/// marks stage 1. A group that exists already (merge) keeps its table. Ids of other
		/// objects are remapped in the later passes, once they are registered.
		/// </summary>
		public void ReplaceImportedFirstStage(IImportContext context, ParameterGroup destinationGroup)
		{
			if (destinationGroup != null)
			{
				TableName = destinationGroup.TableName;
			}
			else if (!string.IsNullOrEmpty(TableName) && string.Equals(TableName, DefaultTableName, StringComparison.OrdinalIgnoreCase))
			{
				// A name made from the source id is made again from the new id when saved.
				TableName = string.Empty;
			}

			Key = context.RegisterExistingImportedObject(Key, ImportedObjectType.ParameterGroup);
			context.SetReplaceImportedStage(Key.Guid, 1);
		}

		/// <summary>
		/// Second import pass, after every group and parameter is saved: maps the owner group, the
		/// default parameter, the stage scheme, the default stage and the signature types to the
		/// imported ones. An owner group that can't be found throws InvalidStructureException;
		/// other ids without a match keep their value. The slave group of a link is mapped in the
		/// third pass.
		/// </summary>
		public void ReplaceImportedSecondStage(IImportContext context)
		{
			context.SetReplaceImportedStage(Key.Guid, 2);

			if (MasterGroupId != 0)
			{
				int newMasterGroupId = context.FindNewObject(MasterGroupId, ImportedObjectType.ParameterGroup);
				if (newMasterGroupId == 0)
					throw new InvalidStructureException(string.Format(ServerResources.Strings.Texts.ImportedParameterGroupNotFound, MasterGroupId));
				MasterGroupId = newMasterGroupId;
			}

			DefaultParameterId = FindNewId(context, DefaultParameterId, ImportedObjectType.Parameter);
			SchemeId = FindNewId(context, SchemeId, ImportedObjectType.Scheme);
			DefaultStageId = FindNewId(context, DefaultStageId, ImportedObjectType.Stage);

			if (SignatureTypeIds != null)
				SignatureTypeIds = SignatureTypeIds.Select(id => FindNewId(context, id, ImportedObjectType.SignatureType)).ToList();
		}

		/// <summary>
		/// Third import pass, after every reference of the import is saved: points a link at the
		/// imported slave group. Returns (and reports in updated) whether the group changed and
		/// must be saved again.
		/// </summary>
		public bool ReplaceImportedThirdStage(IImportContext context, ParameterGroup destinationGroup, out bool updated)
		{
			context.SetReplaceImportedStage(Key.Guid, 3);

			updated = false;
			if (IsLink && SlaveGroupId != 0)
			{
				int newSlaveGroupId = FindNewId(context, SlaveGroupId, ImportedObjectType.ParameterGroup);
				// A slave reference outside the import keeps the one the existing link has.
				if (newSlaveGroupId == SlaveGroupId && destinationGroup != null && destinationGroup.SlaveGroupId != 0)
					newSlaveGroupId = destinationGroup.SlaveGroupId;

				if (newSlaveGroupId != SlaveGroupId)
				{
					SlaveGroupId = newSlaveGroupId;
					updated = true;
				}
			}

			return updated;
		}

		private static int FindNewId(IImportContext context, int oldId, ImportedObjectType type)
		{
			if (oldId == 0)
				return 0;

			int newId = context.FindNewObject(oldId, type);
			return newId != 0 ? newId : oldId;
		}

		private void AssignServerSettings(ParameterGroup group)
		{
			Visibility = group.Visibility;
			LogData = group.LogData;
			LogDataTableName = group.LogDataTableName;
			Icon = (byte[])group.Icon?.Clone();
			ObjectFormat = group.ObjectFormat;
			SupportsRecycleBin = group.SupportsRecycleBin;
			SupportsPrototype = group.SupportsPrototype;
			SupportsOwner = group.SupportsOwner;
			SupportsStages = group.SupportsStages;
			SupportsRevisions = group.SupportsRevisions;
			SupportsExtendedParameters = group.SupportsExtendedParameters;
			SupportsMandatoryAccess = group.SupportsMandatoryAccess;
			SupportsObjectsInstances = group.SupportsObjectsInstances;
			IsObjectsInstancesImpl = group.IsObjectsInstancesImpl;
			SupportsEncryption = group.SupportsEncryption;
			SupportsActivityDates = group.SupportsActivityDates;
			SupportsApplicability = group.SupportsApplicability;
			CanChangeClass = group.CanChangeClass;
			DoubleDirectionLink = group.DoubleDirectionLink;
			IsAsymmetricLink = group.IsAsymmetricLink;
			RevisionNamingRuleGuid = group.RevisionNamingRuleGuid;
			ConfiguratorGuid = group.ConfiguratorGuid;
			UniqueIndexId = group.UniqueIndexId;
			SchemeId = group.SchemeId;
			DefaultStageId = group.DefaultStageId;
			DefaultAccessLevel = group.DefaultAccessLevel;
			SelectionPath = group.SelectionPath;
			LinkRequired = group.LinkRequired;
			SearchQueryLinkFilter = group.SearchQueryLinkFilter;
			SearchQueryLinkPathToFilter = group.SearchQueryLinkPathToFilter;
			AuthorAccessGroup = group.AuthorAccessGroup;
			TableNameGenerated = group.TableNameGenerated;
			SigningParametersData = group.SigningParametersData;
			SignatureTypes = group.SignatureTypes?.ToList();
			SignatureTypeIds = group.SignatureTypeIds?.ToList();
			ObjectsInstancesData = group.ObjectsInstancesData?.Clone();
			ExtendedParametersStorage = group.ExtendedParametersStorage;
			UserEvents = group.UserEvents?.ToList();
			EventHandlers = group.EventHandlers?.ToList();
			SupportsNomenclature = group.SupportsNomenclature;
			Swapped = group.Swapped;
			XAttributes = group.XAttributes;
		}

		/// <summary>
		/// Whether the group's table has the primary key column (system field Key).
		/// </summary>
		public bool ContainsPrimaryKey => SystemParameters?.Contains(SelroLia.DOCs.Common.SystemFields.Key) == true;
	}
}

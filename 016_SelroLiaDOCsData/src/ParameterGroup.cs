using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Server-side description of a parameter group: a reference (main table), a one-to-one or
	/// one-to-many table, a hierarchy table or a link between two groups. Holds the table name,
	/// the master and slave groups, the parameters and the indexes of the group.
	/// </summary>
	[DataContract]
	[DebuggerDisplay("{Key.Id} '{Caption}' ({TableName}) [{GroupType}]")]
	public partial class ParameterGroup : ICloneable
	{
		private GuidKey _key = new GuidKey();

		public ParameterGroup()
		{
		}

		public ParameterGroup(object source)
		{
			Assign(source);
		}

		[DataMember(Order = 1)]
		public virtual GuidKey Key
		{
			get => _key;
			set => _key = value ?? new GuidKey();
		}

		[DataMember(Order = 2)]
		[XmlAttribute]
		public virtual ParameterGroupType GroupType { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual string TableName { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual string Caption { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual string Description { get; set; }

		/// <summary>
		/// The group this one belongs to: the reference of a table, the first group of a link.
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int MasterGroupId { get; set; }

		/// <summary>
		/// The second group of a link.
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int SlaveGroupId { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(LinkType.Undefined)]
		public virtual LinkType LinkType { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(LinkVisibility.None)]
		public virtual LinkVisibility LinkVisibility { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(ParameterGroupHierarchyType.None)]
		public virtual ParameterGroupHierarchyType HierarchyType { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(SystemObjectType.NotSystem)]
		public virtual SystemObjectType SystemType { get; set; }

		/// <summary>
		/// Parameters of the group; null when they were not loaded.
		/// </summary>
		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual ParameterInfoCollection Parameters { get; set; }

		/// <summary>
		/// Indexes of the group's table; null when they were not loaded.
		/// </summary>
		[DataMember(Order = 13, EmitDefaultValue = false)]
		public virtual List<Index> Indexes { get; set; }

		/// <summary>
		/// Whether the group's table can be used (Normal) or must be regenerated.
		/// </summary>
		[DataMember(Order = 14, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual GroupActivityStatus ActivityStatus { get; set; }

		/// <summary>
		/// Parameter shown as the object's name.
		/// </summary>
		[DataMember(Order = 15, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int DefaultParameterId { get; set; }

		/// <summary>
		/// Access checks of a link (flags: which linked side is checked).
		/// </summary>
		[DataMember(Order = 16, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int CheckAccess { get; set; }

		/// <summary>
		/// Objects of the group have classes (types).
		/// </summary>
		[DataMember(Order = 17, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsClasses { get; set; }

		/// <summary>
		/// The group holds system objects.
		/// </summary>
		[DataMember(Order = 18, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsSystemObjects { get; set; }

		/// <summary>
		/// Objects are edited through the desktop (check-out and check-in).
		/// </summary>
		[DataMember(Order = 19, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsDesktop { get; set; }

		/// <summary>
		/// Objects keep a user-defined order.
		/// </summary>
		[DataMember(Order = 20, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsOrder { get; set; }

		/// <summary>
		/// Objects can be signed.
		/// </summary>
		[DataMember(Order = 21, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsSignature { get; set; }

		/// <summary>
		/// Every signature type applies, not a chosen list.
		/// </summary>
		[DataMember(Order = 22, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool UseAllSignatureTypes { get; set; }

		/// <summary>
		/// Objects can be changed in design contexts.
		/// </summary>
		[DataMember(Order = 23, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsDesignContexts { get; set; }

		/// <summary>
		/// Objects have structure types.
		/// </summary>
		[DataMember(Order = 24, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsStructureTypes { get; set; }

		/// <summary>
		/// Objects have configuration settings.
		/// </summary>
		[DataMember(Order = 25, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool SupportsConfigurationSettings { get; set; }

		/// <summary>
		/// Prototype of users' private folders.
		/// </summary>
		[DataMember(Order = 26, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int PrivateFolderPrototypeId { get; set; }

		/// <summary>
		/// Access group given to an object's author.
		/// </summary>
		[DataMember(Order = 27, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int AuthorAccessGroupId { get; set; }

		/// <summary>
		/// Settings of the group's own edit control.
		/// </summary>
		[DataMember(Order = 28, EmitDefaultValue = false)]
		public virtual string UserControl { get; set; }

		/// <summary>
		/// System columns of the group's table; null when they were not loaded.
		/// </summary>
		[DataMember(Order = 29, EmitDefaultValue = false)]
		public virtual List<SelroLia.DOCs.Common.SystemFields> SystemParameters { get; set; }

		/// <summary>
		/// Id of the group (the id of its key).
		/// </summary>
		[XmlIgnore]
		public int Id => Key.Id;

		/// <summary>
		/// The first group a link joins (its master side), as seen from the side the group is shown
		/// from: a swapped link starts at its slave.
		/// </summary>
		public int GetMasterGroupId() => Swapped ? SlaveGroupId : MasterGroupId;

		/// <summary>
		/// The second group a link joins (its slave side), as seen from the side the group is shown
		/// from: a swapped link leads to its master.
		/// </summary>
		public int GetSlaveGroupId() => Swapped ? MasterGroupId : SlaveGroupId;

		[XmlIgnore]
		public bool HasSystemParameters => SystemParameters != null && SystemParameters.Count > 0;

		[XmlIgnore]
		public bool IsLink => GroupType == ParameterGroupType.Link;

		/// <summary>
		/// Groups that own a table of objects: references and their tables.
		/// </summary>
		[XmlIgnore]
		public bool IsTable
		{
			get
			{
				switch (GroupType)
				{
					case ParameterGroupType.Table:
					case ParameterGroupType.Reference:
					case ParameterGroupType.TableOneToMany:
					case ParameterGroupType.HierarchyTable:
					case ParameterGroupType.CommonTableOneToOne:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Copies every setting of another group (a deep copy of its key, parameters and indexes).
		/// </summary>
		public virtual void Assign(object source)
		{
			if (!(source is ParameterGroup group))
				throw new ArgumentException(nameof(source));

			Key = group.Key != null ? new GuidKey(group.Key) : new GuidKey();
			GroupType = group.GroupType;
			TableName = group.TableName;
			Caption = group.Caption;
			Description = group.Description;
			MasterGroupId = group.MasterGroupId;
			SlaveGroupId = group.SlaveGroupId;
			LinkType = group.LinkType;
			LinkVisibility = group.LinkVisibility;
			HierarchyType = group.HierarchyType;
			SystemType = group.SystemType;
			ActivityStatus = group.ActivityStatus;
			DefaultParameterId = group.DefaultParameterId;
			CheckAccess = group.CheckAccess;
			SupportsClasses = group.SupportsClasses;
			SupportsSystemObjects = group.SupportsSystemObjects;
			SupportsDesktop = group.SupportsDesktop;
			SupportsOrder = group.SupportsOrder;
			SupportsSignature = group.SupportsSignature;
			UseAllSignatureTypes = group.UseAllSignatureTypes;
			SupportsDesignContexts = group.SupportsDesignContexts;
			SupportsStructureTypes = group.SupportsStructureTypes;
			SupportsConfigurationSettings = group.SupportsConfigurationSettings;
			PrivateFolderPrototypeId = group.PrivateFolderPrototypeId;
			AuthorAccessGroupId = group.AuthorAccessGroupId;
			UserControl = group.UserControl;
			SystemParameters = group.SystemParameters?.ToList();
			Parameters = (ParameterInfoCollection)group.Parameters?.Clone();
			Indexes = group.Indexes?.Select(index => (Index)index.Clone()).ToList();
			AssignServerSettings(group);
		}

		/// <summary>
		/// A copy of the same runtime type.
		/// </summary>
		public virtual object Clone()
		{
			return Activator.CreateInstance(GetType(), new object[] { this });
		}

		public override string ToString() => string.IsNullOrEmpty(Caption) ? TableName : Caption;
	}
}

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
	public class ParameterGroup : ICloneable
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
		/// A reference or a one-to-many table can hold extended parameters.
		/// </summary>
		[XmlIgnore]
		public virtual bool SupportsExtendedParameters =>
			GroupType == ParameterGroupType.Reference || GroupType == ParameterGroupType.TableOneToMany;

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
			Parameters = (ParameterInfoCollection)group.Parameters?.Clone();
			Indexes = group.Indexes?.Select(index => (Index)index.Clone()).ToList();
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

/*
 * Describes one report column as a set of XML-serialized settings, a runtime type resolved lazily
 * from a stored type name, and a set of merge columns kept as a list of Guid strings.
 * MergeColumnsCollection turns that Guid list into live BomColumn objects, found in the owner's
 * Group.Columns on first access, and it keeps the Guid list in step as items are added, inserted,
 * removed or replaced. A column's identity is its Guid: Equals and GetHashCode use only that, and
 * Clone keeps it, so a clone equals its source. Group must be set before merge columns are read;
 * until then Load returns without loading and tries again on the next access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.ObjectModel;

namespace SelroLia.Reporting.Bom
{
	public class BomColumn
	{
		private Type _dataType;
		private string _dataTypeName;
		private string _dataColumnName;

		/// <summary>
		/// Every string starts empty, matching the "" serialization defaults, and each new instance
		/// gets a fresh Guid.
		/// </summary>
		public BomColumn()
		{
			Name = string.Empty;
			ColumnType = ReportColumnType.CAPTION;
			ParameterName = string.Empty;
			Format = string.Empty;
			Tag = string.Empty;
			DefaultValue = string.Empty;

			DataType = typeof(string);

			MergeType = new MergeType();
			ColumnsMergeType = new MergeType();
			SummaryMergeType = new MergeType();
			MergeColumns = new MergeColumnsCollection(this);
			MergeColumnsIdList = new List<string>();

			Guid = System.Guid.NewGuid().ToString();
		}

		[XmlIgnore]
		public BomGroup Group { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string Name { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string ParameterName { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string Format { get; set; }

		[XmlAttribute]
		[DefaultValue(ReportColumnType.CAPTION)]
		public ReportColumnType ColumnType { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string Tag { get; set; }

		[XmlIgnore]
		public Type DataType
		{
			// Resolves the type once from DataTypeName with Type.GetType and caches it; if the
			// name does not resolve, the result stays null and the lookup is retried on each get.
			get
			{
				if (_dataType == null && !string.IsNullOrEmpty(DataTypeName))
				{
					_dataType = Type.GetType(DataTypeName);
				}
				return _dataType;
			}
			set
			{
				var name = value == null ? string.Empty : value.AssemblyQualifiedName;
				// Assigning a type whose assembly-qualified name equals the stored name, for
				// example typeof(string) twice, returns early and keeps the cache.
				if (string.Compare(name, DataTypeName) == 0)
				{
					return;
				}
				_dataType = value;
				_dataTypeName = name;
			}
		}

		[XmlAttribute]
		[DefaultValue(false)]
		public bool SkipEqualValues { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string DataTypeName
		{
			get { return _dataTypeName; }
			// Null becomes empty, and clearing the cache makes the next DataType read resolve the
			// new name.
			set
			{
				_dataTypeName = value ?? string.Empty;
				_dataType = null;
			}
		}

		[XmlAttribute]
		[DefaultValue("")]
		public string Guid { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string DefaultValue { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool HideDefaultValue { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool UnderlineLastRow { get; set; }

		[XmlElement]
		public MergeType MergeType { get; set; }

		public MergeType ColumnsMergeType { get; set; }

		[XmlIgnore]
		public MergeColumnsCollection MergeColumns { get; set; }

		[XmlArray]
		[XmlArrayItem("Column")]
		public List<string> MergeColumnsIdList { get; set; }

		public MergeType SummaryMergeType { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string SummaryTag { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool HideSingleRowSummary
		{
			// Any mode other than OutputSummary reads as hidden; setting false changes nothing, so
			// this setter can only switch the mode to OutputEmptySummary.
			get { return SingleRowSummaryOutputMode != SingleRowSummaryMode.OutputSummary; }
			set
			{
				if (value)
				{
					SingleRowSummaryOutputMode = SingleRowSummaryMode.OutputEmptySummary;
				}
			}
		}

		[XmlAttribute]
		[DefaultValue(SingleRowSummaryMode.OutputSummary)]
		public SingleRowSummaryMode SingleRowSummaryOutputMode { get; set; }

		/// <summary>
		/// Имя колонки для выборки из данных.
		/// </summary>
		[XmlIgnore]
		public string DataColumnName
		{
			get
			{
				// Computed once and cached, so later changes to Name, ParameterName or ColumnType
				// do not change it; WINDCHILL columns use Name and others use ParameterName, and
				// an empty result falls back to FormatCustomSpecialField(Name).
				if (_dataColumnName == null)
				{
					_dataColumnName = ColumnType == ReportColumnType.WINDCHILL ? Name : ParameterName;
					if (string.IsNullOrEmpty(_dataColumnName))
					{
						_dataColumnName = SpecialFields.FormatCustomSpecialField(Name);
					}
				}
				return _dataColumnName;
			}
		}

		[XmlAttribute]
		[DefaultValue(false)]
		public bool IsParentRelation
		{
			get
			{
				return ColumnType == ReportColumnType.PARENT_RELATION;
			}
			// Setting false leaves ColumnType unchanged; the same holds for IsLinkToFile.
			set
			{
				if (value)
				{
					ColumnType = ReportColumnType.PARENT_RELATION;
				}
			}
		}

		[XmlAttribute]
		[DefaultValue(false)]
		public bool IsLinkToFile
		{
			get
			{
				return ColumnType == ReportColumnType.REF_TO_FILE;
			}
			set
			{
				if (value)
				{
					ColumnType = ReportColumnType.REF_TO_FILE;
				}
			}
		}

		/// <summary>
		/// Equality by Guid only, so two columns with different settings but one Guid are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var column = obj as BomColumn;
			if (column == null)
			{
				return false;
			}

			return Guid == column.Guid;
		}

		public override int GetHashCode()
		{
			return Guid.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// The type fields are copied directly, bypassing the DataType setter, and the Guid list is
		/// copied into a new list so edits to the target do not reach the source; the target keeps
		/// its own MergeColumns collection, which resolves through the target's Group.
		/// </summary>
		internal void CopyTo(BomColumn target)
		{
			target.Name = Name;
			target.ParameterName = ParameterName;
			target.Format = Format;
			target.ColumnType = ColumnType;
			target.Tag = Tag;
			target._dataTypeName = _dataTypeName;
			target._dataType = _dataType;
			target.Guid = Guid;
			target.DefaultValue = DefaultValue;
			target.MergeType = MergeType;
			target.ColumnsMergeType = ColumnsMergeType;
			target.MergeColumnsIdList = MergeColumnsIdList.ToList();
			target.SummaryMergeType = SummaryMergeType;
			target.SummaryTag = SummaryTag;
		}

		/// <summary>
		/// Subclasses override this so that Clone produces an instance of their own type.
		/// </summary>
		protected virtual BomColumn CreateInstance()
		{
			return new BomColumn();
		}

		internal BomColumn Clone()
		{
			var target = CreateInstance();
			CopyTo(target);
			return target;
		}

		/// <summary>
		/// Only the first match in the Guid list is replaced; merge column objects that
		/// MergeColumns has already loaded stay as they are.
		/// </summary>
		internal void ReplaceColumnId(string oldId, string newId)
		{
			int i = MergeColumnsIdList.IndexOf(oldId);
			if(i >= 0)
			{
				MergeColumnsIdList[i] = newId;
			}
		}
	}

	public class BomColumnCollection : MasterObjectList<BomGroup, BomColumn>
	{
		/// <summary>
		/// Links each column to the group that owns this collection, which MergeColumnsCollection
		/// needs in order to resolve Guids.
		/// </summary>
		protected override void SetMasterObjectToItem(BomColumn item, BomGroup masterObject)
		{
			item.Group = masterObject;
		}

		/// <summary>
		/// Clones keep their Guids, so merge ids inside the copied columns still resolve against
		/// the target group's columns.
		/// </summary>
		internal void CopyTo(BomColumnCollection target)
		{
			foreach (var column in this)
			{
				target.Add(column.Clone());
			}
		}
	}

	public class MergeColumnsCollection : CustomList<BomColumn>
	{
		/// <summary>
		/// Set only after a load that had a Group available.
		/// </summary>
		private bool _loaded;

		public MergeColumnsCollection(BomColumn owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}
			Owner = owner;
		}

		public BomColumn Owner { get; private set; }

		/// <summary>
		/// Each stored Guid is looked up among the group's columns; Guids with no match are skipped
		/// and objects already in the list are not added twice.
		/// </summary>
		private void Load()
		{
			if (_loaded)
			{
				return;
			}
			if (Owner.Group == null)
			{
				return;
			}
			foreach (var columnId in Owner.MergeColumnsIdList)
			{
				var column = Owner.Group.Columns.FirstOrDefault(c => string.Compare(c.Guid, columnId) == 0);
				if (column != null && !InnerList.Contains(column))
				{
					InnerList.Add(column);
				}
			}
			_loaded = true;
		}

		private void AddIdToMergeList(BomColumn column)
		{
			if (column == null)
			{
				return;
			}
			if (Owner.MergeColumnsIdList.Contains(column.Guid))
			{
				return;
			}
			Owner.MergeColumnsIdList.Add(column.Guid);
		}

		private void RemoveIdFromMergeList(BomColumn column)
		{
			if (column == null)
			{
				return;
			}
			Owner.MergeColumnsIdList.Remove(column.Guid);
		}

		/// <summary>
		/// Loading first keeps the stored columns ahead of the new item; the item's Guid is
		/// appended only if it is not already listed.
		/// </summary>
		public override void Add(BomColumn item)
		{
			Load();
			base.Add(item);
			AddIdToMergeList(item);
		}

		/// <summary>
		/// Clearing the Guid list as well means a later Load finds nothing to restore.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			Owner.MergeColumnsIdList.Clear();
		}

		public override bool Contains(BomColumn item)
		{
			Load();
			return base.Contains(item);
		}

		public override void CopyTo(BomColumn[] array, int arrayIndex)
		{
			Load();
			base.CopyTo(array, arrayIndex);
		}

		public override int Count
		{
			get
			{
				Load();
				return base.Count;
			}
		}

		public override System.Collections.Generic.IEnumerator<BomColumn> GetEnumerator()
		{
			Load();
			return base.GetEnumerator();
		}

		protected override BomColumn GetValue(int index)
		{
			Load();
			return base.GetValue(index);
		}

		public override void Sort()
		{
			Load();
			base.Sort();
		}

		public override void Sort(Comparison<BomColumn> comparison)
		{
			Load();
			base.Sort(comparison);
		}

		public override void Sort(System.Collections.Generic.IComparer<BomColumn> comparer)
		{
			Load();
			base.Sort(comparer);
		}

		public override void Sort(int index, int count, System.Collections.Generic.IComparer<BomColumn> comparer)
		{
			Load();
			base.Sort(index, count, comparer);
		}

		public override int IndexOf(BomColumn item)
		{
			Load();
			return base.IndexOf(item);
		}

		public override void Insert(int index, BomColumn item)
		{
			Load();
			base.Insert(index, item);
			AddIdToMergeList(item);
		}

		/// <summary>
		/// The Guid is dropped only when the item was actually in the list.
		/// </summary>
		public override bool Remove(BomColumn item)
		{
			Load();
			if (!base.Remove(item))
			{
				return false;
			}
			RemoveIdFromMergeList(item);
			return true;
		}

		public override void RemoveAt(int index)
		{
			Load();
			// The item is read before removal so that its Guid can still be dropped.
			var item = this[index];
			base.RemoveAt(index);
			RemoveIdFromMergeList(item);
		}

		protected override void SetValue(int index, BomColumn value)
		{
			Load();
			var oldValue = this[index];

			base.SetValue(index, value);
			
			// The new Guid is appended at the end of the Guid list, so replacing at index 0 of
			// [A,B] gives ids [B,C] while the list holds [C,B].
			RemoveIdFromMergeList(oldValue);
			AddIdToMergeList(value);
		}
	}
}

/*
 * A BomGroup is a node in a tree of report groups. It owns its child groups, columns and sort
 * rules through master-object collections that set each item's back-reference, and its filter
 * points back to it. The group orders DataRows through its sort rules and tests rows through its
 * filter. CopyTo deep-copies a group, then gives every copied column a new Guid and rewrites the
 * old Guid in the target's sort rules, filter terms and merge lists. GetParameterGroup walks the
 * path of groups from the root down and resolves each group's OutputName to a parameter group;
 * static factories build fixed column sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Reporting.Bom.BomGroupFilter;
using SelroLia.Reporting.Bom.Resources;
using System.Xml.Serialization;

namespace SelroLia.Reporting.Bom
{
	public sealed class BomGroup : IComparer<DataRow>, IBomGroup
	{
		private BomFilter _filter;
		private SortRuleCollection _sortRulez;
		private BomColumnCollection _columns;
		private BomGroupCollection _childs;
		private string _tag;
		/// <summary>
		/// Cache for ChildObjectListLevel, where -1 means not yet computed. It is never reset, so
		/// changing Type or ParentGroup after the first read does not update it.
		/// </summary>
		private int _childObjectsLevel;

		public BomGroup()
		{
			_childObjectsLevel = -1;
			Name = string.Empty;
			Tag = string.Empty;
			OutputName = string.Empty;
			Header = string.Empty;
			Type = BomGroupType.Parameters;
			// Assigned through the property setters so the filter and the collections get their
			// back-reference to this group.
			Filter = new BomFilter();
			Children = new BomGroupCollection();
			Columns = new BomColumnCollection();
			SortRules = new SortRuleCollection();
		}

		[XmlIgnore]
		public BomGroup ParentGroup { get; internal set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string Name { get; set; }

		[XmlAttribute]
		[DefaultValue(BomGroupType.Parameters)]
		public BomGroupType Type { get; set; }

		[XmlAttribute]
		[DefaultValue(ReportColumnType.CAPTION)]
		public ReportColumnType GroupColumnType { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string Tag
		{
			get
			{
				// An unset or empty tag falls back to Name: with Name "Parts" and no tag, Tag
				// returns "Parts".
				if (!string.IsNullOrEmpty(_tag))
				{
					return _tag;
				}
				return Name;
			}
			set
			{
				_tag = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(0)]
		public int Order { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string OutputName { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string Header { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool FillPositions { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int PositionStep { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int FirstPosition
		{
			// Always reads 0, so with DefaultValue(0) it is never written. On reading, its value
			// goes into AddToPrevGroupPosition.
			get { return 0; }
			set { AddToPrevGroupPosition = value; }
		}

		[XmlAttribute]

		[DefaultValue(0)]
		public int AddToPrevGroupPosition { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool UniteRecords { get; set; }

		public bool AllowGroupByParameter
		{
			get
			{
				return Type == BomGroupType.Parameters ||
					Type == BomGroupType.DependRelations ||
					Type == BomGroupType.BackDependRelations;
			}
		}

		public bool OutputGroupHeader
		{
			get
			{
				// && binds tighter than ||, so ObjectsList groups show a header only when Header
				// is non-empty, while the other listed types always do.
				return AllowGroupByParameter || Type == BomGroupType.Constants || Type == BomGroupType.Macro
					   || Type == BomGroupType.ObjectsList && !string.IsNullOrEmpty(Header);
			}
		}

		[XmlArray]
		[XmlArrayItem("Group")]
		public BomGroupCollection Children
		{
			get { return _childs; }
			set
			{
				// The old collection is detached first. The new value must not be null, because
				// MasterObject is set on it.
				if (_childs != null)
				{
					_childs.MasterObject = null;
				}
				_childs = value;
				_childs.MasterObject = this;
			}
		}

		[XmlElement("Filter")]
		public BomFilter Filter
		{
			get { return _filter; }
			set
			{
				_filter = value;
				// Null is accepted; the back-reference is set only on a non-null filter.
				if (_filter != null)
				{
					_filter.BomGroup = this;
				}
			}
		}

		[XmlArray]
		[XmlArrayItem("Column")]
		public BomColumnCollection Columns
		{
			get { return _columns; }
			set
			{
				if (_columns != null)
				{
					_columns.MasterObject = null;
				}
				_columns = value;
				_columns.MasterObject = this;
			}
		}

		[XmlElement]
		public SortRuleCollection SortRules
		{
			get { return _sortRulez; }
			set
			{
				if (_sortRulez != null)
				{
					_sortRulez.MasterObject = null;
				}
				_sortRulez = value;
				_sortRulez.MasterObject = this;
			}
		}

		[XmlAttribute]
		public bool ShowSettingsBeforeReport { get; set; }

		[XmlAttribute]
		public DateTime ResourcesStartDate { get; set; }

		[XmlAttribute]
		public DateTime ResourcesEndDate { get; set; }

		[XmlAttribute]
		public int ResourcesTimeStep { get; set; }

		[XmlArray]
		public Guid[] PlanningSpaces { get; set; }

		public int ChildObjectListLevel
		{
			get
			{
				if (_childObjectsLevel < 0)
				{
					// Computed on first read, from this group up through its parents.
					_childObjectsLevel = GetChildObjectListLevel();
				}
				return _childObjectsLevel;
			}
		}

		public bool IsRelation
		{
			get
			{
				return
					Type == BomGroupType.ObjectsList ||
					Type == BomGroupType.DependRelations ||
					Type == BomGroupType.BackDependRelations ||
					Type == BomGroupType.BackDependRelationsVersions;
			}
		}

		public bool IsChildObjectsList
		{
			get { return Type == BomGroupType.ChildObjectsList; }
		}

		public BomGroup CopyTo(BomGroupCollection targetCollection)
		{
			if (targetCollection == null)
			{
				throw new ArgumentNullException("targetCollection");
			}

			var target = new BomGroup();
			// The target is added to the collection before copying, so it is attached to its
			// parent while its contents are filled.
			targetCollection.Add(target);
			CopyTo(target);
			return target;
		}

		public void CopyTo(BomGroup target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			target.Name = Name;
			target.Type = Type;
			// This copies the getter's value, so a source with an empty tag gives the target an
			// explicit tag equal to the source Name.
			target.Tag = Tag;
			target.OutputName = OutputName;
			target.Header = Header;

			target.Children.Clear();
			// BomGroupCollection.CopyTo calls CopyTo for each child, so nested groups are copied
			// the same way and their columns also get new Guids.
			Children.CopyTo(target.Children);

			if (Filter == null)
			{
				target.Filter = null;
			}
			else
			{
				// Clone returns object; as yields null if the clone is not a BomFilter.
				target.Filter = Filter.Clone() as BomFilter;
			}

			target.Columns.Clear();
			Columns.CopyTo(target.Columns);

			target.SortRules.Clear();
			SortRules.CopyTo(target.SortRules);

			// The cloned columns, sort rules and filter still carry the source Guids. Each column
			// gets its own new Guid and every reference to the old one in the target group is
			// rewritten, so the copy shares no column ids with the source.
			foreach (var column in target.Columns)
			{
				ReplaceColumnId(column, System.Guid.NewGuid().ToString());
			}
		}

		private static void ReplaceColumnId(BomColumn column, string newId)
		{
			string oldId = column.Guid;
			column.Guid = newId;
			// With no Group there are no sort rules, filter or sibling columns to update.
			if (column.Group == null)
			{
				return;
			}

			// Each group part gets the old-to-new id swap: sort rules, filter terms, then every
			// column's merge id list.
			foreach (var sr in column.Group.SortRules)
			{
				sr.ReplaceColumnId(oldId, newId);
			}
			if(column.Group.Filter != null)
			{
				column.Group.Filter.ReplaceColumnId(column.Group.Filter.Terms, oldId, newId);
			}

			foreach (var c in column.Group.Columns)
			{
				c.ReplaceColumnId(oldId, newId);
			}
		}

		public int Compare(DataRow x, DataRow y)
		{
			if (SortRules == null)
			{
				// With no sort rules every pair of rows compares equal, so sorting leaves the
				// order to the sort algorithm.
				return 0;
			}
			return SortRules.Compare(x, y);
		}

		public bool Match(DataRow row)
		{
			// Filter is used without a null check; the second argument is passed as null.
			return Filter.Match(row, null);
		}

		IEnumerable<IBomGroup> IBomGroup.Children
		{
			get { return Children.Cast<IBomGroup>(); }
		}

		IBomGroup IBomGroup.ParentGroup
		{
			get { return ParentGroup; }
		}

		public bool ContainsColumn(string columnTag)
		{
			foreach (var columnt in Columns)
			{
				// Case-sensitive match on Tag; the first match returns.
				if (string.Compare(columnt.Tag, columnTag) == 0)
				{
					return true;
				}
			}
			return false;
		}

		public void RemoveColumn(BomColumn column)
		{
			// After the column is removed, references to it are cleared. Going through
			// MergeColumns.Remove drops its Guid from each remaining column's id list as well.
			Columns.Remove(column);
			foreach (var existingColumn in Columns)
			{
				// Уберем колонки из группировки
				existingColumn.MergeColumns.Remove(column);
			}
			// Уберем колонку из сортировки
			foreach (SortRule sortRule in SortRules)
			{
				if (sortRule.Column == column)
				{
					// The sort rule stays in the list with no column.
					sortRule.Column = null;
				}
			}
			// Уберем колонку из фильтра
			Filter.RemoveColumn(Filter.Terms, column);
		}

		public ParameterGroup GetParameterGroup(ParameterGroup rootParameterGroup)
		{
			// Walks the groups from the root down to this one, starting from rootParameterGroup.
			// Groups that are neither ObjectsList nor Parameters reset to the root, and an empty
			// OutputName keeps the current group. Otherwise OutputName is parsed as a
			// ReferencePath relative to the current group, and if that gives no group item, it is
			// followed key by key.
			var result = rootParameterGroup;
			var groups = GetGroupsPath();

			foreach (BomGroup group in groups)
			{
				if (group.Type != BomGroupType.ObjectsList && group.Type != BomGroupType.Parameters)
				{
					result = rootParameterGroup;
					continue;
				}

				if (string.IsNullOrEmpty(group.OutputName))
				{
					continue;
				}

				ReferencePath path;
				if (ReferencePath.TryParse(group.OutputName, result, out path))
				{
					var pathItem = path.CurrentItem as GroupPathItem;
					if (pathItem != null)
					{
						result = pathItem.Group;
						continue;
					}
				}

				// "[Doc]->[Parts]" or "Doc.Parts" gives the keys "Doc" and "Parts": separators
				// split, brackets and spaces trimmed, empty pieces dropped.
				var keys = group.OutputName.Split(new[] { "->", "." }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim(new[] { '[', ']' }).Trim());
				foreach (var s in keys)
				{
					// For a link group, the lookup continues in its SlaveGroup.
					if (result.IsLinkGroup && result.SlaveGroup != null)
					{
						result = result.SlaveGroup;
					}
					// The cast throws InvalidCastException if result is not a
					// ParameterGroupManager.
					var g = ((ParameterGroupManager)result).GetRelations().Find(s);
					if (g == null)
					{
						// An unknown key sends the walk back to the root and skips the rest of
						// this group's keys; later groups in the path still apply.
						result = rootParameterGroup;
						break;
					}
					result = g;
				}
			}

			return result;
		}

		/// <summary>
		/// Same walk as the overload above, but it starts from, and falls back to, the reference's
		/// ParameterGroup.
		/// </summary>
		public ParameterGroup GetParameterGroup(Reference rootReference)
		{
			var result = rootReference.ParameterGroup;
			var groups = GetGroupsPath();

			foreach (BomGroup group in groups)
			{
				if (group.Type != BomGroupType.ObjectsList && group.Type != BomGroupType.Parameters)
				{
					result = rootReference.ParameterGroup;
					continue;
				}

				if (string.IsNullOrEmpty(group.OutputName))
				{
					continue;
				}

				ReferencePath path;
				if (ReferencePath.TryParse(group.OutputName, result, out path))
				{
					var pathItem = path.CurrentItem as GroupPathItem;
					if (pathItem != null)
					{
						result = pathItem.Group;
						continue;
					}
				}

				var keys = group.OutputName.Split(new[] { "->", "." }, StringSplitOptions.RemoveEmptyEntries).
					Select(s => s.Trim(new[] { '[', ']' }).Trim());

				foreach (var s in keys)
				{
					if (result.IsLinkGroup && result.SlaveGroup != null)
					{
						result = result.SlaveGroup;
					}
					var g = ((ParameterGroupManager)result).GetRelations().Find(s);
					if (g == null)
					{
						result = rootReference.ParameterGroup;
						break;
					}
					result = g;
				}
			}

			return result;
		}

		private List<BomGroup> GetGroupsPath()
		{
			var result = new List<BomGroup>();
			ForEachInPath(g =>
				{
					result.Add(g);
					return true;
				});
			// ForEachInPath visits this group first and then goes upward, so reversing puts the
			// root first.
			result.Reverse();
			return result;
		}

		private int GetChildObjectListLevel()
		{
			var level = 0;
			// Counts ChildObjectsList groups from this one upward and stops at the first relation
			// group, which is not counted. For example, ChildObjectsList with a ChildObjectsList
			// parent under an ObjectsList gives 2.
			ForEachInPath(g =>
				{
					if (g.IsRelation)
					{
						return false;
					}
					if (g.IsChildObjectsList)
					{
						level++;
					}
					return true;
				});
			return level;
		}

		private void ForEachInPath(Func<BomGroup, bool> action)
		{
			// The walk stops as soon as action returns false. Recursion depth equals the depth of
			// the tree.
			if (!action(this))
			{
				return;
			}

			if (ParentGroup != null)
			{
				ParentGroup.ForEachInPath(action);
			}
		}

		public override string ToString()
		{
			return Name;
		}

		public static BomColumnCollection CreateSignatureListColumns()
		{
			// Each call builds new columns with new Guids. The date column keeps the string type
			// with the "d" format, and the image column holds byte arrays.
			return new BomColumnCollection
			       {
			       	new BomColumn
			       	{
			       		Name = Texts.SignatureType,
			       		ParameterName = ReportSignatureParameter.TYPE.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.SignatureType,
			       		DataType = typeof(string),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.Surname,
			       		ParameterName = ReportSignatureParameter.FIRST_NAME.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.Surname,
			       		DataType = typeof(string),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.ShortName,
			       		ParameterName = ReportSignatureParameter.SHORT_NAME.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.ShortName,
			       		DataType = typeof(string),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.Date,
			       		ParameterName = ReportSignatureParameter.DATE.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.Date,
			       		DataType = typeof(string),
			       		Format = "d",
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.Resolution,
			       		ParameterName = ReportSignatureParameter.RESOLUTION.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.Resolution,
			       		DataType = typeof(string),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.Image,
			       		ParameterName = ReportSignatureParameter.IMAGE.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.Image,
			       		DataType = typeof(byte[]),
			       	},
			       	new BomColumn
			       	{
			       		Name = SelroLia.DOCs.Resources.Strings.Texts.Actualite,
			       		ParameterName = ReportSignatureParameter.ACTUALITE.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = SelroLia.DOCs.Resources.Strings.Texts.Actualite,
			       		DataType = typeof(string),
			       	},
			       };
		}

		public static BomColumnCollection CreateResourceListColumns()
		{
			// Labour and time-fund values are typed as double, and start and finish as DateTime.
			return new BomColumnCollection
			       {
			       	new BomColumn
			       	{
			       		Name = Texts.LabourPlain,
			       		ParameterName = ReportResourceParameter.RESOURCE_WORK_PLAIN.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.LabourPlain,
			       		DataType = typeof(double),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.LabourFact,
			       		ParameterName = ReportResourceParameter.RESOURCE_WORK_FACT.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.LabourFact,
			       		DataType = typeof(double),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.WorkTimeFond,
			       		ParameterName = ReportResourceParameter.WORKTIME_FOND.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.WorkTimeFond,
			       		DataType = typeof(double),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.OvertimeLabourPlain,
			       		ParameterName = ReportResourceParameter.RESOURCE_OVERTIME_WORK_PLAIN.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.OvertimeLabourPlain,
			       		DataType = typeof(double),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.OvertimeLabourFact,
			       		ParameterName = ReportResourceParameter.RESOURCE_OVERTIME_WORK_FACT.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.OvertimeLabourFact,
			       		DataType = typeof(double),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.LowbusyPlain,
			       		ParameterName = ReportResourceParameter.RESOURCE_EXPECT_PLAIN.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.LowbusyPlain,
			       		DataType = typeof(double),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.LowbusyFact,
			       		ParameterName = ReportResourceParameter.RESOURCE_EXPECT_FACT.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.LowbusyFact,
			       		DataType = typeof(double),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.Start,
			       		ParameterName = ReportResourceParameter.RESOURCE_START.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.Start,
			       		DataType = typeof(DateTime),
			       	},
			       	new BomColumn
			       	{
			       		Name = Texts.Finish,
			       		ParameterName = ReportResourceParameter.RESOURCE_FINISH.ToString(),
			       		ColumnType = ReportColumnType.CAPTION,
			       		Tag = Texts.Finish,
			       		DataType = typeof(DateTime),
			       	},
			       };
		}
	}

	public class BomGroupCollection : MasterObjectList<BomGroup, BomGroup>
	{
		protected override void SetMasterObjectToItem(BomGroup item, BomGroup masterObject)
		{
			// MasterObjectList hook that sets the child's ParentGroup, which the path walks and
			// ChildObjectListLevel depend on.
			item.ParentGroup = masterObject;
		}

		internal void CopyTo(BomGroupCollection target)
		{
			foreach (var group in this)
			{
				var newGroup = new BomGroup();
				// The new group is added before copying so its ParentGroup is already set while
				// CopyTo fills it.
				target.Add(newGroup);
				group.CopyTo(newGroup);
			}
		}
	}
}

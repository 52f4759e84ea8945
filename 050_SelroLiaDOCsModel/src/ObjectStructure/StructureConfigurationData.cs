/*
 * Holds an object-structure configuration: a tree of structure groups, a list of columns and the
 * filter variables, all tied to one server connection. Every group keeps one column-data entry per
 * column, so the methods that add or remove groups or columns also update the other list.
 * Serialize first prunes empty and duplicate groups, normalises ordering flags, system columns and
 * column indexes, then writes XML through IXmlSerializable. Deserialize reads current XML in
 * ReadXml, or the older flat layout in ReadOldXml when the version differs, and then runs the same
 * normalisation.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.ObjectModel;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectStructure
{
	[XmlRoot("ObjectStructureDataCollection")]
	public class StructureConfigurationData : IXmlSerializable
	{
		/// <summary>
		/// The default column is found later by matching its name against this resource caption,
		/// not by a fixed id.
		/// </summary>
		public static readonly string CaptionOfDefaultColumn = Texts.CaptionOfObjectStructureDefaultColumn;
		private int _version;
		/// <summary>
		/// Both read-only wrappers are created lazily over the live lists, so they show later
		/// additions and removals.
		/// </summary>
		private ReadOnlyCollection<StructureColumn> _readonlyColumns;
		private ReadOnlyCollection<StructureGroup> _readonlyGroups;
		private readonly List<StructureColumn> _columns = new List<StructureColumn>();
		private readonly List<StructureGroup> _groups = new List<StructureGroup>();

		private StructureConfigurationData()
		{
		}

		public StructureConfigurationData(ServerConnection connection)
			: this()
		{
			Connection = connection;
			Variables = new VariableCollection(Connection);
		}

		public ServerConnection Connection { get; internal set; }

		public StructureGroup this[string path]
		{
			get
			{
				// Groups with a null or empty Path never match; returns null when nothing matches.
				return _groups.Find(o => !String.IsNullOrEmpty(o.Path) && o.Path.Equals(path));
			}
		}

		public void CreateDefaultStructure(ParameterGroup parameterGroup)
		{
			// The group has no parent, so it becomes a new root and skips the duplicate check in
			// CreateGroup.
			var parameterGroupStructureGroup = CreateGroup(parameterGroup, StructureGroupType.ParameterGroup, null);

			// An existing default column is reused, so calling this for many parameter groups
			// shares one default column.
			var column = _columns.FirstOrDefault(c => c.Name == CaptionOfDefaultColumn);

			if (column == null)
			{
				column = CreateColumn(Guid.NewGuid(), CaptionOfDefaultColumn, false);
			}

			// The default column shows the group's default visible parameter as a bracketed
			// formula, e.g. a parameter named Name gives "[Name]".
			parameterGroupStructureGroup.GroupSettings[column.Id] = new ParameterColumnData(string.Format("[{0}]", parameterGroup.DefaultVisibleParameter.Name), null, null, false, null, null);

			CheckSystemColumns();
			SetDefaultGroupSettings(parameterGroupStructureGroup);

			if (parameterGroup.HasHierarchy)
			{
				SetDefaultGroupSettings(parameterGroupStructureGroup.CreateChild(parameterGroup, StructureGroupType.Children, HierarchyDirections.Children));
			}
		}

		static void SetDefaultGroupSettings(StructureGroup group)
		{
			group.GroupSettings.ShowCreateCommand = true;
			group.GroupSettings.ShowDeleteCommand = true;
			// Ordering is switched on only where the group can support it.
			group.GroupSettings.SupportsOrder = group.CanSupportOrder;
		}

		public void CreateDefaultStructure(IEnumerable<ParameterGroup> parameterGroups)
		{
			foreach (var pg in parameterGroups)
			{
				CreateDefaultStructure(pg);
			}
		}

		public IEnumerable<StructureGroup> Roots => _groups.Where(g => g.Parent == null);

		public ReadOnlyCollection<StructureGroup> Groups => _readonlyGroups ?? (_readonlyGroups = new ReadOnlyCollection<StructureGroup>(_groups));

		public StructureGroup CreateGroup(ParameterGroup parameterGroup, StructureGroupType type, StructureGroup parent, String userPath = null)
		{
			return CreateGroup(parameterGroup, type, parent, HierarchyDirections.None, userPath);
		}

		public StructureGroup CreateGroup(ParameterGroup parameterGroup, StructureGroupType type, StructureGroup parent, HierarchyDirections hierarchyDirection, String userPath = null)
		{
			if (type == StructureGroupType.Children)
			{
				hierarchyDirection = HierarchyDirections.Children;
			}

			// Only non-root groups are checked for duplicates, against the path built by appending
			// this type, direction and group id to the parent's path.
			if (parent != null && GroupAlreadyExist(type.AppendToPath(parent.Path, hierarchyDirection, parameterGroup?.Guid.ToString() ?? string.Empty)))
				throw new InvalidOperationException("Structure already exist");
			var result = new StructureGroup(this, parameterGroup, type, parent, userPath);
			// Every group holds one entry per column. Dynamic columns get dynamic (formula) data and the
			// rest get Parameters.
			_columns.ForEach(c => result.GroupSettings[c.Id] = BaseColumnData.CreateEmpty(c.IsDynamic ? ColumnDataType.Dynamic : ColumnDataType.Parameter));
			if (parent != null && type != StructureGroupType.UserFolder)
			{
				// A null parameter group maps to Guid.Empty, which makes FindSimilarStructure
				// throw, so non-folder child groups need a parameter group.
				var similarStructure = FindSimilarStructure(parameterGroup?.Guid ?? Guid.Empty, parent.GroupId, type);
				result.CopyPropertiesFrom(similarStructure);
			}
			// Assigned after copying, so the chosen direction wins over any copied value.
			result.GroupSettings.HierarchyDirection = hierarchyDirection;
			_groups.Add(result);
			return result;
		}

		StructureGroup FindSimilarStructure(Guid groupId, Guid parentGroupId, StructureGroupType type)
		{
			if (groupId == Guid.Empty) throw new ArgumentNullException(nameof(groupId));
			// A match needs the same group id, the same parent group id and the same type; root
			// groups never match.
			return _groups.FirstOrDefault(g => g.GroupId.Equals(groupId) && g.Parent != null && g.Parent.GroupId.Equals(parentGroupId) && g.Type == type);
		}

		//Search all children 
		internal static bool DefaultSearch(StructureGroup group, HashSet<StructureGroup> visited)
		{
			// Returns true only when the group and every descendant not yet visited are hidden and
			// empty; the visited set stops cycles from recursing forever.
			if (group.ShowInStructure || !group.IsEmpty)
				return false;
			if (group.Children?.Any() != true)
				return true;
			visited.Add(group);
			// ToArray fixes the child list before recursing, because the recursion keeps adding to
			// the visited set that Except reads lazily.
			return group.Children.Except(visited).ToArray().All(x => DefaultSearch(x, visited));
		}

		public void RemoveGroup(StructureGroup group)
		{
			if (group == null)
				throw new ArgumentNullException("group");
			_groups.Remove(group);
			// Every remaining group is also told to drop the removed group, so no references to it
			// are left behind.
			_groups.ForEach(g => g.RemoveGroup(group));
		}

		public void AddGroup(StructureGroup group, StructureGroup parentGroup)
		{
			// Precondition: the group must already be linked to the parent as a child or class
			// before it joins the flat list.
			if (parentGroup.Children.Contains(group) || parentGroup.Classes.Contains(group))
			{
				// Existing column data on the group is replaced with empty entries for every
				// current column.
				_columns.ForEach(c => group.GroupSettings[c.Id] = BaseColumnData.CreateEmpty(c.IsDynamic ? ColumnDataType.Dynamic : ColumnDataType.Parameter));
				_groups.Add(group);
			}
			else
			{
				throw new InvalidOperationException("Can't add group to data collection. First add it to parent group.");
			}
		}

		bool GroupAlreadyExist(string path)
		{
			return _groups.Any(g => g.Path.Equals(path));
		}

		void ResetSupportOrder()
		{
			// The &= can only clear SupportsOrder on groups that cannot support it; it never turns
			// ordering on.
			_groups.ForEach(x => x.GroupSettings.SupportsOrder &= x.CanSupportOrder);
		}

		private void RemoveEmptyGroups()
		{
			// Sorting by path makes the first item of each duplicate bucket below the one with the
			// smallest path, and that is the one kept.
			_groups.Sort((x, y) => x.Path.CompareTo(y.Path));

			var g = new List<StructureGroup>();
			foreach (var structureGroup in _groups)
			{
				// User folders are never pruned here.
				if (structureGroup.Type == StructureGroupType.UserFolder)
					continue;

				if (structureGroup.Type == StructureGroupType.ClassObject)
				{
					// A class group is kept if it or any class below it is shown in the structure.
					if (!HasChildClasses(structureGroup))
						g.Add(structureGroup);

					continue;
				}

				// Other groups are pruned when they and their whole subtree are hidden and empty.
				if (DefaultSearch(structureGroup, new HashSet<StructureGroup>()))
					g.Add(structureGroup);
			}

			bool HasChildClasses(StructureGroup classGroup)
			{
				if (classGroup.ShowInStructure)
					return true;
				return classGroup.FlattenManyUnique(x => x.Classes, x => x).Any(x => x.ShowInStructure); //Naive search
			}

			var secondaryGroups = new List<StructureGroup>();

			//Only line and parameter group can be linked on one
			foreach (var linkOrParams in _groups
				.Where(g => g.Type.IsLinkOrParameterGroup)
				.GroupBy(g => $"{g.GroupId} {g.Type.Type == StructureGroupTypes.SwappedToMany || g.Type.Type == StructureGroupTypes.SwappedToOne} {g.GroupSettings.HierarchyDirection} {g.Parent?.Path}")
				.ToDictionary(x => x.Key, x => x.ToArray()).Values.Where(g => g.Count() > 1))
			{
				secondaryGroups.AddRange(linkOrParams.Skip(1));
			}

			bool RemoveGroupsWithoutParent(StructureGroup[] roots)
			{
				// Groups that were roots before pruning stay; any other group that now has no
				// parent is removed.
				var rootPaths = roots.ConvertToHashSet(x => x.Path);
				var second = _groups.Where(g => g.Parent == null && !rootPaths.Contains(g.Path)).ToList();
				second.ForEach(RemoveGroup);
				return second.Count > 0;
			}

			// The root snapshot is taken before any removal, so it lists only the original roots.
			var r = Roots.ToArray();

			g.ForEach(RemoveGroup);

			if (secondaryGroups.Count > 0)
			{
				secondaryGroups.ForEach(RemoveGroup);
			}

			// Repeats until a pass finds no more parentless non-root groups.
			while (RemoveGroupsWithoutParent(r))
			{
			}
		}

		public ReadOnlyCollection<StructureColumn> Columns => _readonlyColumns ?? (_readonlyColumns = new ReadOnlyCollection<StructureColumn>(_columns));

		public StructureColumn CreateColumn(Guid id, Boolean isDynamic = false)
		{
			return CreateColumn(id, String.Empty, isDynamic);
		}

		public StructureColumn CreateColumn(Guid id, String columnName, Boolean isDynamic = false)
		{
			if (_columns.Any(c => c.Id == id))
				throw new InvalidOperationException("Column already exist");

			var result = new StructureColumn(this, id, columnName, isDynamic, true)
			{
				Index = _columns.Select(o => o.Index).DefaultIfEmpty(-1).Max() + 1
			};
			AddColumn(result);
			return result;
		}

		private void AddColumn(StructureColumn column)
		{
			if (_columns.Any(o => o.Id.Equals(column.Id)))
				throw new InvalidOperationException("Column already exist");
			_columns.Add(column);
			_groups.ForEach(g =>
			{
				// Unlike CreateGroup, existing data is kept; only groups missing the column get an
				// empty entry.
				if (!g.GroupSettings.Columns.ContainsKey(column.Id))
				{
					g.GroupSettings[column.Id] = BaseColumnData.CreateEmpty(column.IsDynamic ? ColumnDataType.Dynamic : ColumnDataType.Parameter);
				}
			});
		}

		public void RemoveColumn(Guid id)
		{
			var column = _columns.Find(o => o.Id.Equals(id));
			// An unknown id is ignored, which lets CheckSystemColumns remove columns that may not
			// exist.
			if (column == null) return;
			RemoveColumn(column);
		}

		public void RemoveColumn(StructureColumn column)
		{
			if (column == null)
				throw new ArgumentNullException("column");
			_columns.Remove(column);
			_groups.ForEach(g => g.GroupSettings.RemoveColumn(column.Id));
		}

		internal void CheckSystemColumns()
		{
			// Icon and state columns are always ensured; the two design-context columns exist only
			// while a visible group supports design contexts.
			if (!_columns.Any(c => c.Id == StructureColumn.SystemColumns.IconColumn))
			{
				CreateColumn(StructureColumn.SystemColumns.IconColumn);
			}

			if (!_columns.Any(c => c.Id == StructureColumn.SystemColumns.StateColumn))
			{
				CreateColumn(StructureColumn.SystemColumns.StateColumn);
			}

			if (HasVisibleGroupSupportsDesignContexts())
			{
				if (!_columns.Any(c => c.Id == StructureColumn.SystemColumns.DesignContextChangesColumn))
				{
					CreateColumn(StructureColumn.SystemColumns.DesignContextChangesColumn);
				}

				if(!_columns.Any(c => c.Id == StructureColumn.SystemColumns.DesignContextConflictColumn))
				{
					CreateColumn(StructureColumn.SystemColumns.DesignContextConflictColumn);
				}
			}
			else
			{
				RemoveColumn(StructureColumn.SystemColumns.DesignContextChangesColumn);
				RemoveColumn(StructureColumn.SystemColumns.DesignContextConflictColumn);
			}
		}

		public Boolean HasVisibleGroupSupportsDesignContexts()
		{
			foreach (var group in _groups)
			{
				// A group counts as visible when all of its ancestors are shown; its own flag is
				// not checked.
				if (group.AllParents.All(p => p.ShowInStructure))
				{
					var parameterGroup = group.GetParameterGroupForSettings();

					if (parameterGroup != null)
					{
						if (parameterGroup.SupportsDesignContexts || (parameterGroup.ReferenceGroup?.SupportsDesignContexts ?? false))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public void UpdateColumnIndexes()
		{
			// Columns are renumbered from 0 in index order, with negative indexes moved to the
			// end, e.g. indexes -1, 3, 5 become 2, 0, 1.
			_columns.Sort((x, y) => x.Index - y.Index);
			var i = 0;
			foreach (var c in _columns.Where(c => c.Index >= 0))
				c.Index = i++;
			foreach (var c in _columns.Where(c => c.Index < 0))
				c.Index = i++;
		}

		public void UpdateDynamicColumnData(StructureColumn column)
		{
			if (column == null)
				throw new ArgumentNullException("column");
			// Every group's entry for this column is replaced by empty data of the column's
			// current kind, so earlier settings for it are lost.
			_groups.ForEach(g => g.GroupSettings[column.Id] = BaseColumnData.CreateEmpty(column.IsDynamic ? ColumnDataType.Dynamic : ColumnDataType.Parameter));
		}

		public VariableCollection Variables
		{
			get;
			set;
		}

		public String Serialize()
		{
			// Pruning runs first because the system-column check depends on which visible groups
			// remain.
			RemoveEmptyGroups();
			ResetSupportOrder();
			CheckSystemColumns();
			UpdateColumnIndexes();
			// A configuration with no columns and no groups is stored as an empty string instead
			// of XML.
			if (_columns.Count == 0 && _groups.Count == 0)
				return String.Empty;
			return XmlSerializerManager.Serialize(this, Connection);
		}

		public static StructureConfigurationData Deserialize(String xmlData, ServerConnection connection)
		{
			var result = XmlSerializerManager.Deserialize<StructureConfigurationData>(xmlData, connection);
			if (result != null)
			{
				// Loaded data gets the same normalisation as before saving, but empty groups are
				// not pruned.
				result.CheckSystemColumns();
				result.UpdateColumnIndexes();
				result.ResetSupportOrder();
			}
			return result;
		}

		public XmlSchema GetSchema()
		{
			//Важно, что в этом методе возвращается null
			//если его убрать нужно обратить вниание на метод ReadXml
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// The connection comes from the reader, and the variables are reset before any
			// FilterVariables element replaces them.
			Connection = reader.GetConnection();
			Variables = new VariableCollection(Connection);

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "RootStructureGroup":
							{
								var group = new StructureGroup(this);
								// The group joins the list before its subtree is read.
								_groups.Add(group);
								group.ReadXml(reader.ReadSubtree());
								break;
							}

						case "StructureColumn":
							var column = new StructureColumn(this);
							column.ReadXml(reader.ReadSubtree());
							// Columns without an id are dropped; a repeated id updates the
							// existing column instead of adding a second one.
							if (column.Id != Guid.Empty)
							{
								var existColumn = _columns.FirstOrDefault(c => c.Id.Equals(column.Id));
								if (existColumn != null)
									existColumn.CopyPropertiesFrom(column);
								else
									AddColumn(column);
							}
							break;

						case "FilterVariables":
							Variables = VariableCollection.Deserialize(reader.ReadString(), Connection);
							break;

						case "ObjectStructureDataCollection":
							// A missing Version attribute gives -1, so it differs from the stored
							// version and the old-format reader handles the rest.
							var version = reader.MoveToAttribute("Version") ? int.Parse(reader.Value) : -1;
							if (version != _version)
							{
								ReadOldXml(reader);
							}
							break;
					}
				}
			}
		}

		private void ReadOldXml(XmlReader reader)
		{
			var linkGroups = new SortedList<String, StructureGroup>();
			StructureGroup rootGroup = null;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "StructureGroup":
							var group = new StructureGroup(this);
							group.ReadXml(reader.ReadSubtree());

							var groupId = Guid.Empty;
							String path = group.ReferencePath;
							// Because && binds tighter than ||, an empty reference path makes the
							// group the root even when a root was already found; otherwise the
							// first group whose bracketed path equals its own id becomes the root.
							if (rootGroup == null && Guid.TryParse(path.Trim('[', ']'), out groupId) && groupId.Equals(group.GroupId) || String.IsNullOrEmpty(path))
								rootGroup = group;
							else if (!String.IsNullOrEmpty(path))
								linkGroups.Add(path.Replace("->", "."), group);
							break;

						case "StructureColumn":
							var column = new StructureColumn(this);
							column.ReadXml(reader.ReadSubtree());
							if (column.Id != Guid.Empty)
							{
								if (!_columns.Any(c => c.Id.Equals(column.Id)))
									AddColumn(column);
							}
							break;

						case "ObjectStructureDataCollection":
							// The end of the old root element stops reading, and the rebuild below
							// is skipped.
							return;
					}
				}
			}
			if (rootGroup != null)
			{
				// The root is rebuilt through CreateGroup so that it gets an entry for every
				// column loaded so far.
				var similarRootGroup = CreateGroup(rootGroup.ParameterGroup, rootGroup.Type, null);
				similarRootGroup.CopyPropertiesFrom(rootGroup);
				foreach (var oldGroup in linkGroups)
				{
					// Each old group is attached under the first existing group whose path is a
					// proper prefix of its key and shorter by fewer than 40 characters.
					_groups.FirstOrDefault(g => (oldGroup.Key.Length - g.Path.Length) > 0 && (oldGroup.Key.Length - g.Path.Length) < 40 && oldGroup.Key.StartsWith(g.Path))
						.CreateChild(oldGroup.Value.ParameterGroup, oldGroup.Value.Type).CopyPropertiesFrom(oldGroup.Value);
				}
			}
			linkGroups.Clear();
		}

		public void WriteXml(XmlWriter writer)
		{
			// The Version attribute goes on the root element, which ReadXml compares with the
			// stored version.
			writer.WriteAttributeString("Version", _version.ToString());
			// Only root groups are written directly, each in its own RootStructureGroup element.
			foreach (var group in Roots)
			{
				writer.WriteStartElement("RootStructureGroup");
				group.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteStartElement("Columns");
			_columns.ForEach(c =>
			{
				writer.WriteStartElement("StructureColumn");
				c.WriteXml(writer);
				writer.WriteEndElement();
			});
			writer.WriteEndElement();
			// FilterVariables is written only when variables exist; ReadXml then keeps the fresh
			// empty collection it made.
			if (Variables != null)
			{
				writer.WriteStartElement("FilterVariables");
				writer.WriteString(Variables.Serialize());
				writer.WriteEndElement();
			}
		}
	}
}

/*
 * Represents one step of an indirect link path: it wraps a parameter group, holds the read-only
 * and select-from-children flags plus an optional filter, and builds the candidate next steps.
 * GetItems scans every reference in the catalog, recursing into one-to-many tables. AddLinkGroup
 * keeps only links that point back at this step's group and are visible from the master side. When
 * a link's master sits inside nested tables, AddTableOneToMany inserts table items between the
 * link and its children. Equality and hashing use only the group and the select-from-children
 * flag, so items that differ only in read-only state or filter count as equal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using Res = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class IndirectLinkPathItem : LinkPathItem
	{
		private Filter _filter;

		/// <summary>
		/// New items start read-only whichever constructor is used; restored data then overrides
		/// the flag.
		/// </summary>
		public IndirectLinkPathItem(IndirectLinkPathItem parent, Structure.ParameterGroup link)
			: base(parent, link)
		{
			IsReadOnly = true;
		}

		/// <summary>
		/// Создает объект-элемент пути, описывающий корневую связь объектной модели.
		/// </summary>
		/// <param name="path">Родительский путь.</param>
		/// <param name="group">Корневая связь.</param>
		public IndirectLinkPathItem(IndirectLinkPath path, Structure.ParameterGroup group)
			: base(path, group)
		{
			IsReadOnly = true;
		}

		/// <summary>
		/// Элемент пути не может быть отредактирован.
		/// </summary>
		[DefaultValue(true)]
		public bool IsReadOnly { get; set; }

		/// <summary>
		/// Выборка осуществляется по цепочке связей объекта на который ссылается данная связь.
		/// В связи с этим конечные объекты выборки могут не относится к потомкам родительских групп данной связи.
		/// </summary>
		[DefaultValue(false)]
		public bool IsSelectFromChilden { get; set; }
		/// <summary>
		/// A select-from-children item shows its group name wrapped in the select-child text.
		/// </summary>
		public override string Name
		{
			get
			{
				if (IsSelectFromChilden)
				{
					return string.Format(Res.Texts.SelectChildFromObjectText, Group.Name);
				}
				return Group.Name;
			}
		}

		/// <summary>
		/// Non-link groups report Group; link groups defer to the base type.
		/// </summary>
		public override PathItemType Type
		{
			get
			{
				if (!Group.Type.IsLink)
					return PathItemType.Group;

				return base.Type;
			}
		}

		/// <summary>
		/// Null when the owning path is not an IndirectLinkPath.
		/// </summary>
		public new IndirectLinkPath Path => base.Path as IndirectLinkPath;

		#region Работа с фильтрацией

		/// <summary>
		/// Returns the stored instance, and Clone hands this same Filter object to the copy.
		/// </summary>
		public Filter GetFilter()
		{
			return _filter;
		}

		public void SetFilter(Filter filter)
		{
			_filter = filter;
		}
		#endregion

		/// <summary>
		/// The group object itself is passed to string.Format. One-to-many tables get the list
		/// wording, and all other groups the reference wording.
		/// </summary>
		public string GetFromLinkText()
		{
			var fromGroup = GetFromGroup();
			if (fromGroup.IsTableOneToMany)
			{
				return string.Format(Res.Texts.ListXText, fromGroup);
			}
			return string.Format(Res.Texts.ReferenceXText, fromGroup);
		}

		public string GetToLinkText()
		{
			var toGroup = GetToGroup();
			if (toGroup.IsTableOneToMany)
			{
				return string.Format(Res.Texts.ListXText, toGroup);
			}
			return string.Format(Res.Texts.ReferenceXText, toGroup);
		}

		/// <summary>
		/// For a link or a one-to-many table the "from" side is its master group; otherwise it is
		/// the group itself.
		/// </summary>
		public Structure.ParameterGroup GetFromGroup()
		{
			if (Group.IsLinkGroup || Group.IsTableOneToMany)
			{
				return Group.MasterGroup;
			}

			return Group;
		}

		public Structure.ParameterGroup GetToGroup()
		{
			if (Group.IsLinkGroup)
			{
				return Group.SlaveGroup;
			}
			return Group;
		}

		protected override List<PathItem> GetItems()
		{
			List<IndirectLinkPathItem> items = new List<IndirectLinkPathItem>();
			// По всем ссылкам
			foreach (ReferenceInfo refInfo in Group.Connection.ReferenceCatalog.GetReferences())
			{
				ScanGroup(items, refInfo.Description);
			}

			return items.OfType<PathItem>().ToList();
		}

		/// <summary>
		/// Метод используется при сканировании связей ссылочного объекта 
		/// для определения всех возможных связей от указанного объекта.
		/// </summary>
		private void ScanGroup(List<IndirectLinkPathItem> result, ParameterGroup group)
		{
			// 1-1
			foreach (ParameterGroup linkGroup in group.OneToOneLinks)
			{
				AddLinkGroup(result, linkGroup);
			}

			// 1-*
			foreach (ParameterGroup linkGroup in group.OneToManyLinks)
			{
				AddLinkGroup(result, linkGroup);
			}

			// 1-* таблица
			foreach (ParameterGroup tableGroup in group.OneToManyTables)
			{
				// Tables are not added as items here; they are only searched for links nested
				// inside them.
				ScanGroup(result, tableGroup);
			}
		}

		/// <summary>
		/// A group inside a one-to-many table that is not the path's master group is compared
		/// through the table's reference group. A link is kept only when it is not that group and
		/// its slave matches it: for the path's master group, the slave groups must be equal; for a
		/// group with a master, the slave must be that master; otherwise the slave must be the
		/// group itself.
		/// </summary>
		protected virtual bool AddLinkGroup(List<IndirectLinkPathItem> result, ParameterGroup link)
		{
			var group = (Group.MasterGroup is not null && Group != Path.MasterGroup && Group.MasterGroup.IsTableOneToMany)
				? Group.MasterGroup.ReferenceGroup
				: Group;

			if (link == group)
			{
				return false;
			}

			if (group == this.Path.MasterGroup)
			{
				if (link.SlaveGroup != group.SlaveGroup)
				{
					return false;
				}
			}
			else if (group.MasterGroup is not null)
			{
				if (link.SlaveGroup != group.MasterGroup)
				{
					return false;
				}
			}
			else
			{
				if (link.SlaveGroup != group)
				{
					return false;
				}
			}

			// Links with any visibility other than MasterOnly or Anywhere are rejected.
			if (link.LinkVisibility != LinkVisibility.MasterOnly
				&& link.LinkVisibility != LinkVisibility.Anywhere)
			{
				return false;
			}

			IndirectLinkPathItem item = new IndirectLinkPathItem(this, link);

			result.Add(item);

			var current = AddTableOneToMany(result, item, link.MasterGroup);

			// No table chain was built and the link's master is the master of the path's master
			// group, so the item is given an explicit empty child list.
			if (current is null && link.MasterGroup == this.Path.MasterGroup.MasterGroup)
			{
				item.AddItems(new List<PathItem>());
			}

			return true;
		}

		/// <summary>
		/// Returns null when the group is not a table. Otherwise the table and its enclosing tables
		/// are collected innermost first, then walked outermost first, each new item nested under
		/// the previous one. For T2 inside T1, the list is [T2, T1]: T1 goes under the parent, T2
		/// under T1, and the T2 item is returned.
		/// </summary>
		private IndirectLinkPathItem AddTableOneToMany(List<IndirectLinkPathItem> result, IndirectLinkPathItem parent, Structure.ParameterGroup group)
		{
			if (!group.IsTableOneToMany)
			{
				return null;
			}

			List<ParameterGroup> list = new List<ParameterGroup>();
			FillTreeOfOneToManyTables(list, group);

			IndirectLinkPathItem current = parent;

			for (int i = list.Count - 1; i >= 0; i--)
			{
				var tableGroup = list[i];

				var oldLink = result.FirstOrDefault(it => it.Group == group);

				if (oldLink is null)
				{
					oldLink = new IndirectLinkPathItem(current, tableGroup);
				}

				current.AddItems(new List<PathItem> { oldLink });
				current = oldLink;

			}

			return current;
		}

		/// <summary>
		/// Recursion stops at the first master group that is not a one-to-many table.
		/// </summary>
		private void FillTreeOfOneToManyTables(List<ParameterGroup> groups, ParameterGroup parentProup)
		{
			if (parentProup.IsTableOneToMany)
			{
				groups.Add(parentProup);

				FillTreeOfOneToManyTables(groups, parentProup.MasterGroup);
			}
		}

		/// <summary>
		/// Never allowed on an item that is already select-from-children; otherwise it depends on
		/// whether the target group (the slave group for a link) has a hierarchy.
		/// </summary>
		public bool GetCanSetNextItemAsSelectFromChilden()
		{
			if (IsSelectFromChilden)
			{
				return false;
			}

			if (!Group.IsLinkGroup)
			{
				return Group.HasHierarchy;
			}

			return Group.SlaveGroup.HasHierarchy;
		}

		protected override PathItem Clone(PathItem parent)
		{
			// A null parent re-roots the copy on this item's path.
			var clone = parent is not null ? new IndirectLinkPathItem((IndirectLinkPathItem)parent, Group) : new IndirectLinkPathItem(this.Path, Group);
			CopyTo(clone);

			clone.IsReadOnly = IsReadOnly;
			clone.SetFilter(GetFilter());
			clone.IsSelectFromChilden = IsSelectFromChilden;

			return clone;
		}

		protected override bool EqualsCore(PathItem obj)
		{
			var item = obj as IndirectLinkPathItem;
			if (item is null)
			{
				return false;
			}

			return item.Group == Group && IsSelectFromChilden == item.IsSelectFromChilden;
		}

		protected override int GetHashCodeCore()
		{
			// A null group contributes 0, and XOR with the flag's hash keeps the hash consistent
			// with EqualsCore.
			return (this.Group is not null ? this.Group.GetHashCode() : 0)
				^ this.IsSelectFromChilden.GetHashCode();
		}


	}
}

/*
 * Wraps a search path item as a tool-tree node whose code is the item's path text and whose icon
 * reflects its kind. Each nested path item becomes another PathItemGroup when Children is first
 * read, so the tree grows one level at a time.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Tools
{
	public class PathItemGroup : GuidTool
	{
		public PathItemGroup(PathItem pathItem, bool useBrackets = true)
			: base(pathItem.Name, pathItem.Name, GetGuid(pathItem))
		{
			PathItem = pathItem ?? throw new ArgumentNullException(nameof(pathItem));

			// Items that do not support search get no code. For the rest, the path is pointed at
			// this item before its text is read, so ToString reflects this item.
			if (PathItem.SupportSearchType != SupportSearchTypes.NotSupported)
			{
				PathItem.Path.SetPathToItem(PathItem);

				var code = PathItem.Path.ToString();
				// Without brackets the first and last characters are dropped, so a path text of 9
				// characters yields the middle 7. A text shorter than 2 characters makes Substring
				// throw.
				Code = useBrackets ? code : code.Substring(1, code.Length - 2);
			}

			Icon = GetIcon();
		}

		public PathItem PathItem
		{
			get;
		}

		/// <summary>
		/// Counts path items rather than Children, so GetIcon in the constructor can ask this
		/// without filling the child list.
		/// </summary>
		public override bool HasChildren
		{
			get { return PathItem.Items.Count > 0; }
		}

		public override bool IsGroupedMethod
		{
			get { return false; }
		}

		protected override void FillChildren()
		{
			foreach (var item in PathItem.Items)
			{
				if (item.Items.Count == 0)
				{
					item.Path.SetPathToItem(item);
				}
				var itemGroup = new PathItemGroup(item);
				Children.Add(itemGroup);
			}
		}

		private IconImage GetIcon()
		{
			if (!HasChildren)
			{
				return PathItem.Icon;
			}

			// Only items with sub-items reach here; unlisted kinds fall back to the item's own
			// icon.
			switch (PathItem.Type)
			{
				case PathItemType.ChildObjects://Дети
				case PathItemType.AllChildObjects://Все дети
				case PathItemType.AllParentObjects://Все родители
				case PathItemType.ParentHierarchyLink://Родитель по иерархии
				case PathItemType.ChildHierarchyLink://Дети по иерархии
					return IconImage.Get("SpecificationRequirements_small");
				case PathItemType.SystemParameters://Системные параметры объекта
					return IconImage.Get("Table_small");
				case PathItemType.Signature:
					return IconImage.Get("SignatureTypes_small");
				case PathItemType.Link://Ссылка Link
					ParameterGroup parameterGroup = (PathItem as LinkPathItem).Group;
					return LinkExtensions.GetLinkTypeIcon(parameterGroup.LinkVisibility, parameterGroup.LinkType, true);
				case PathItemType.Parameter://Ссылка Parameter
					return (PathItem as ParameterPathItem).Parameter.TypeIcon;
				case PathItemType.Group://Группа
					ParameterGroup child = (PathItem as GroupPathItem).Group;
					return child.IsReference || child.IsTableOneToMany ? child.Icon : child.TypeIcon;
			}

			return PathItem.Icon;
		}

		private static System.Guid GetGuid(PathItem pathItem)
		{
            return pathItem switch
            {
                GroupPathItem group => group.Group.Guid,
                ParameterPathItem param => param.Parameter.Guid,
                SystemParametersPathItem sysParam => sysParam.Group.Guid,
                ObjectStagesPathItem objStage => objStage.Group.Guid,
                _ => System.Guid.Empty,
            };
        }
	}
}

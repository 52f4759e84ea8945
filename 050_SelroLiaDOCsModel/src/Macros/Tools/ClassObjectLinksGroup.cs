/*
 * Builds the links node of a class in the macro tool tree. It starts from the path items of the
 * reference that owns the class and keeps only the navigation steps that apply to this class,
 * wrapping each kept item in a PathItemGroup.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Tools
{
	public class ClassObjectLinksGroup : ToolGroup
	{
		public ClassObjectLinksGroup(ClassObject classObject)
			: base(Strings.Texts.LinksText)
		{
			ClassObject = classObject ?? throw new ArgumentNullException(nameof(classObject));
			LinksParameterGroups = classObject.GetLinks();
			ReferencePath = new ReferencePath(classObject.Classes.Owner);
		}

		public ClassObject ClassObject { get; }

		public ParameterGroupCollection LinksParameterGroups { get; }

		public ReferencePath ReferencePath { get; }

		public override bool IsFolder => false;

		public override bool HasChildren => true;

		protected override void FillChildren()
		{
			foreach (var item in ReferencePath.CurrentItem.Items)
			{
				if (!ValidatePathItem(item))
				{
					continue;
				}

				Children.Add(new PathItemGroup(item));
			}
		}

		/// <summary>
		/// A link item passes only when its parameter group belongs to this class; child-object
		/// items need at least one child class, the parent item needs at least one parent class,
		/// and any other item kind is dropped.
		/// </summary>
		private bool ValidatePathItem(PathItem item)
		{
			if (item is LinkPathItem linkItem)
			{
				return ClassObject.ParameterGroups.Contains(linkItem.Group);
			}

			if (item is AllChildObjectsPathItem)
			{
				return ClassObject.ChildClasses.Count > 0;
			}

			if (item is ChildObjectsPathItem)
			{
				return ClassObject.ChildClasses.Count > 0;
			}

			if (item is ParentObjectPathItem)
			{
				return ClassObject.GetParentObjectClasses().Count > 0;
			}

			return false;
		}
	}
}

/*
 * Represents one class in the project resources class tree. It exposes that class's attributes as
 * ResourceTypeAttributes and tells whether the class inherits the non-expendable or the expendable
 * root class.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.ProjectResources;

namespace SelroLia.DOCs.References.ProjectResources
{
	public class ProjectResourcesType : ClassObject
	{
		public new ResourceTypeAttributes Attributes
		{
			get
			{
				// Yields null if the base attributes are of another type; the tree's
				// CreateAttributes overrides create this type.
				return base.Attributes as ResourceTypeAttributes;
			}
		}

		internal ProjectResourcesType( ProjectResourcesTypes owner )
			: base( owner )
		{
		}

		public new ProjectResourcesTypes Classes
		{
			get
			{
				return (ProjectResourcesTypes)base.Classes;
			}
		}

		public bool IsNonExpendableResourcesReference
		{
			get
			{
				return IsInherit(ProjectResourcesTypes.Keys.NonExpendableResourcesReference);
			}
		}

		public bool IsExpendableResourcesReference
		{
			get
			{
				return IsInherit(ProjectResourcesTypes.Keys.ExpendableResourcesReference);
			}
		}
	}
}

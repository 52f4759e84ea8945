/*
 * Defines the class type of project option values and its class tree. The tree creates one
 * ProjectOptionValuesType for every class, whatever its guid, and ProjectOptionValuesReference
 * uses this type to decide which classes get objects.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class ProjectOptionValuesType : SelroLia.DOCs.Model.Classes.ClassObject
	{
		internal ProjectOptionValuesType(ProjectOptionValuesTypes owner)
			: base(owner)
		{
		}

		public new ProjectOptionValuesTypes Classes
		{
			// A direct cast; a tree of another type throws.
			get { return (ProjectOptionValuesTypes)base.Classes; }
		}
	}

	public class ProjectOptionValuesTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<ProjectOptionValuesType>
	{
		internal ProjectOptionValuesTypes(ParameterGroup group)
			: base(group)
		{
		}

		protected override ProjectOptionValuesType CreateClassObject(Guid classGuid)
		{
			return new ProjectOptionValuesType(this);
		}
	}
}

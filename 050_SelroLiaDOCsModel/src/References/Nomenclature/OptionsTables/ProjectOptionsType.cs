/*
 * Project options classes live in a special class tree built over a parameter group, and the tree
 * makes a ProjectOptionsType for each class it holds.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class ProjectOptionsType : SelroLia.DOCs.Model.Classes.ClassObject
	{
		internal ProjectOptionsType(ProjectOptionsTypes owner)
			: base(owner)
		{
		}

		public new ProjectOptionsTypes Classes
		{
			get { return (ProjectOptionsTypes)base.Classes; }
		}
	}

	public class ProjectOptionsTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<ProjectOptionsType>
	{
		internal ProjectOptionsTypes(ParameterGroup group)
			: base(group)
		{
		}

		protected override ProjectOptionsType CreateClassObject(Guid classGuid)
		{
			// classGuid is ignored, so every class of the tree gets the same type.
			return new ProjectOptionsType(this);
		}
	}
}

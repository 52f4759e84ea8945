/*
 * Defines the class tree for changed-parameter entries. ChangedParameterTypes creates a
 * ChangedParameterType for whatever class Guid it is asked for, and each type reaches its owning
 * tree through a typed Classes property.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public static class ChangedParameterClasses
	{
        public static readonly Guid ChangedParameter = new Guid("73224c48-a7ad-4af5-b868-78d233c00e6b");
	}
	
	public class ChangedParameterType : ClassObject
	{
		internal ChangedParameterType(ChangedParameterTypes classTree) : base(classTree)
		{
		}

		public new ChangedParameterTypes Classes
		{
			get { return (ChangedParameterTypes)base.Classes; }
		}
	}

	public class ChangedParameterTypes : SpecialClassTree<ChangedParameterType>
	{
		internal ChangedParameterTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>
		/// The classGuid is ignored; every class object here is the same type.
		/// </summary>
		protected override ChangedParameterType CreateClassObject(Guid classGuid)
		{
			return new ChangedParameterType(this);
		}
	}
}

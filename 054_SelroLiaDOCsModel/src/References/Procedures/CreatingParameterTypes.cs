/*
 * A class tree for creating-parameter entries. The tree turns every class it is asked for into a
 * CreatingParameterType, and each type exposes its owning tree as Classes.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public static class CreatingParameterClasses
	{
		public static readonly Guid CreatingParameter = new Guid("35fff077-8e7b-49cb-b4d4-803339c2bc04");
	}

    public class CreatingParameterType : ClassObject
    {
        internal CreatingParameterType(CreatingParameterTypes owner) : base(owner)
        {
        }	

		public new CreatingParameterTypes Classes => (CreatingParameterTypes)base.Classes;
    }

    public class CreatingParameterTypes : SpecialClassTree<CreatingParameterType>
    {
        internal CreatingParameterTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// classGuid is ignored, so every class in this tree becomes the same type.
        /// </summary>
        protected override CreatingParameterType CreateClassObject(Guid classGuid)
        {
            return new CreatingParameterType(this);
        }
    }
}

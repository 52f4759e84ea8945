/*
 * A special reference holding CreatingParameterObject entries. Its nested factory builds the
 * reference and its class tree from a master parameter group.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class CreatingParametersReference : SpecialReference<CreatingParameterObject>
	{
		private CreatingParametersReference(ParameterGroup group) : base(group)
		{
		}

		protected override CreatingParameterObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Returns null for any class that is not a CreatingParameterType, so only classes from
			// that tree produce entries.
			if (!(classObject is CreatingParameterType))
				return null;

			return new CreatingParameterObject(this);
		}

		public new CreatingParameterTypes Classes => base.Classes as CreatingParameterTypes;

		/// <summary>
		/// The constructor is private, so instances come from this nested factory.
		/// </summary>
		internal class Factory : SpecialReferenceFactory<CreatingParametersReference, CreatingParameterTypes>
		{
			public override CreatingParametersReference CreateReference(ParameterGroup masterGroup)
			{
				return new CreatingParametersReference(masterGroup);
			}

			public override CreatingParameterTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new CreatingParameterTypes(masterGroup);
			}
		}
	}
}

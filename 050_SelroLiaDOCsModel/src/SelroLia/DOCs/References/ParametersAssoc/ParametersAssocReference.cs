/*
 * Supplies the reference for parameter associations. Its nested factory builds both the reference
 * and its class tree from an optional master parameter group, and the reference then turns class
 * objects into records.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ParametersAssoc
{
	#nullable enable
	public class ParametersAssocReference : SpecialReference<ParametersAssocReferenceObject>
	{
		public new class Factory : SpecialReferenceFactory<ParametersAssocReference, ParametersAssocTypes>
		{
			public override ParametersAssocReference CreateReference(ParameterGroup? masterGroup)
				=> new ParametersAssocReference(masterGroup);

			public override ParametersAssocTypes CreateClassTree(ParameterGroup? masterGroup)
				=> new ParametersAssocTypes(masterGroup);

			internal Factory()
			{
			}
		}

		public new ParametersAssocTypes Classes => (ParametersAssocTypes) base.Classes;

		private ParametersAssocReference(ParameterGroup? masterGroup)
			: base(masterGroup)
		{
		}

		protected override ParametersAssocReferenceObject? CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any class object that is not a ParametersAssocType produces no record, so null here
			// means the class belongs to another tree.
			if (!(classObject is ParametersAssocType parametersAssocType))
				return null;

			var temp = parametersAssocType.IsParametersAssociation;
			return new ParametersAssocReferenceObject(this);
		}
	}
}

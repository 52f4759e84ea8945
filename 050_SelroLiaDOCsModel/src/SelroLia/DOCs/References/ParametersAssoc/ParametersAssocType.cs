/*
 * Class node of the parameter association tree, typed to its owning ParametersAssocTypes and able
 * to tell whether it inherits the ParametersAssociation class.
 */
using System;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.ParametersAssoc
{
	#nullable enable
	public class ParametersAssocType : ClassObject
	{
		public new ParametersAssocTypes Classes => (ParametersAssocTypes) base.Classes;

		public Boolean IsParametersAssociation => IsInherit(ParametersAssocTypes.Keys.ParametersAssociation);

		internal ParametersAssocType(ParametersAssocTypes owner)
			: base(owner)
		{
		}
	}
}

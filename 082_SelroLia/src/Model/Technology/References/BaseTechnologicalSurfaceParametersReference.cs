/*
 * Generic base for references holding surface parameters: it ties a reference type to the
 * BaseTechnologicalSurfaceParameter subtype it stores and passes the master group to
 * SpecialReference.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Model.Technology.References
{
	public abstract class BaseTechnologicalSurfaceParametersReference<TReference, TSurfaceParameter> : SpecialReference<TSurfaceParameter> where TReference : Reference where TSurfaceParameter : BaseTechnologicalSurfaceParameter<TReference>
	{
		public BaseTechnologicalSurfaceParametersReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}
	}
}

/*
 * A technological parameter kind that adds nothing to TechnologicalParameter; only its type
 * differs.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public class KTEParameter : TechnologicalParameter
	{
		public KTEParameter(TechnologicalParametersReference reference)
			: base(reference)
		{
		}
	}
}

/*
 * Lists the technological-parameter fields that a flowchart action can target.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum TechnologicalParameterActionType
	{
		Value,
		Qualitet,
		Roughness,
		RoughnessDescription,
		Name,
		Nominal,
		UpperAllowance,
		LowerAllowance
	}
}

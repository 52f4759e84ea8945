/*
 * Adds nothing to ParameterRule except a public parameterless constructor.
 */
namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
	public class RtfParameterRule : ParameterRule
    {
		public RtfParameterRule()
		{
		}
	}
}

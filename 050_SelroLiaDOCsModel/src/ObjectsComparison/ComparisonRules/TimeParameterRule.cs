/*
 * A DateTimeParameterRule whose only change is setting Format to "T".
 */
using System;
namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
	[Serializable]
	public class TimeParameterRule : DateTimeParameterRule
    {
        internal override string Format => "T";
    }
}

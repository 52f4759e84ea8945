/*
 * Compares values like DateTimeParameterRule but formats them with the short date pattern "d".
 */
using System;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
    [Serializable]
    public class DateParameterRule : DateTimeParameterRule
    {
        internal override string Format => "d";
    }
}

/*
 * Parameter rule for date and time values that compares both sides after converting them to
 * DateTime.
 */
using System;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
    [Serializable]
    public class DateTimeParameterRule : ParameterRule
    {
        internal DateTimeParameterRule()
        {
        }

        /// <summary>
        /// "G" is the general date pattern with long time.
        /// </summary>
        internal override string Format => "G";

        protected override bool EqualsCore(ObjectValue left, ObjectValue right)
        {
            var leftValueAsDate = left.ToDateTime();
            var rightValueAsDate = right.ToDateTime();

            // DateTime.Equals compares ticks only, so values that differ just in DateTimeKind
            // count as equal.
            return leftValueAsDate.Equals(rightValueAsDate);
        }
    }
}

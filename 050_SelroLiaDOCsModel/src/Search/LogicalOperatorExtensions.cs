/*
 * Gives the localized display text for a logical operator: And, Or and Else each map to their own
 * text, and any other value gives an empty string.
 */
using System;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
    public static class LogicalOperatorExtensions
    {
        public static string GetName(this LogicalOperator logicalOperator)
        {
            switch (logicalOperator)
            {
                case LogicalOperator.And:
                    return Texts.AndText;
                case LogicalOperator.Or:
                    return Texts.OrText;
                case LogicalOperator.Else:
                    return Texts.ElseLogicalOperatorText;
                default:
                    return String.Empty;
            }
        }
    }
}

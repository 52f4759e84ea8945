/*
 * Serializes a tree of OptionTerm nodes into a compact boolean expression string, using '&' for
 * And, '|' for Or, '!' for negation and parentheses for groups. GenerateOptionExpressionString
 * walks the root's Terms with AppendGroupString. That method recurses into nested groups and
 * passes each leaf to AppendTermString, which resolves value Guids to text through the dictionary.
 * Every helper appends to the one StringBuilder obtained from CacheStringBuilder, and that builder
 * is handed back to CacheStringBuilder.GetString once the text is finished.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using DataObjects;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;

    internal class LogicalExpressionGenerator
    {
        public static string GenerateOptionExpressionString(OptionTerm optionTerm, Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            var builder = CacheStringBuilder.GetBuilder();
            AppendGroupString(optionTerm, optionTerm.Terms, builder, optionValuesDictionary);
            // Each "!!" pair is dropped before the string is returned, so a doubled negation reads
            // as none; for example "!!a" becomes "a".
            return CacheStringBuilder.GetString(builder.Replace("!!", string.Empty));
        }

        private static void AppendGroupString(
            OptionTerm parent,
            List<OptionTerm> terms,
            StringBuilder builder,
            Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            // An empty list appends nothing, so a group with no terms produces "()".
            for (var i = 0; i < terms.Count; i++)
            {
                var term = terms[i];

                // Skip the first iteration.
                if (i > 0)
                {
                    // The operator comes from the current term and joins it to the previous
                    // sibling, so the first term's LogicalOperator is never used; terms A(And),
                    // B(Or), C(And) produce "A|B&C".
                    builder.Append(GetLogicalOperatorString(term.LogicalOperator));
                }

                if (term.IsGroup)
                {
                    builder.Append('(');
                    AppendGroupString(term, term.Terms, builder, optionValuesDictionary);
                    builder.Append(')');
                }
                else
                {
                    AppendTermString(term, builder, optionValuesDictionary);
                }
            }
        }

        private static string GetLogicalOperatorString(string logicalOperator)
        {
            // Only the exact text "And" maps to '&'; null, "Or" or any other value maps to '|'.
            return logicalOperator == "And" ? "&" : "|";
        }

        private static void AppendTermString(OptionTerm optionTerm, StringBuilder builder, Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            // A leaf with no values writes no text of its own.
            if (optionTerm.Values.IsEmpty())
                return;
            // IsOneOf gives "(x|y)", IsNotOneOf gives "!(x|y)" and NotEqual gives "!x". Any other
            // operator, including null, writes only the first value and ignores the rest.
            if (optionTerm.Operator == "IsOneOf")
            {
                AppendValues(builder, optionTerm.Values, optionValuesDictionary);
            }
            else if (optionTerm.Operator == "IsNotOneOf")
            {
                AppendValues(builder, optionTerm.Values, optionValuesDictionary, inverse: true);
            }
            else if (optionTerm.Operator == "NotEqual")
            {
                builder.Append('!').Append(GetValueString(optionTerm.Values.First(), optionValuesDictionary));
            }
            else
            {
                builder.Append(GetValueString(optionTerm.Values.First(), optionValuesDictionary));
            }
        }

        /// <summary>
        /// Returns the same builder it was given. With values resolving to "x" and "y" and inverse
        /// set, it appends "!(x|y)"; a single value gives "(x)".
        /// </summary>
        private static StringBuilder AppendValues(
            StringBuilder builder,
            List<Guid> values,
            Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary,
            bool inverse = false)
        {
            if (inverse)
            {
                builder.Append('!');
            }
            builder.Append('(');
            for (var i = 0; i < values.Count; i++)
            {
                builder.Append(GetValueString(values[i], optionValuesDictionary));
                if (i < values.Count - 1)
                {
                    builder.Append("|");
                }
            }
            builder.Append(')');
            return builder;
        }


        /// <summary>
        /// The method to get the value from the dictionary with the option value names.
        /// </summary>
        /// <param name="valueGuid">Value guid.</param>
        /// <param name="optionValuesDictionary">Dictionary with the option values.</param>
        /// <returns>Value to find in the dictionary with option value names.</returns>
        private static string GetValueString(Guid valueGuid, Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            // A Guid that is missing from the dictionary falls back to an empty Value, so nothing
            // is written for it.
            return optionValuesDictionary.GetDictValueOrDefault(valueGuid, (Value: string.Empty, OptionName: string.Empty)).Value;
        }
    }
}

/*
 * Reads a Conditions XML string into an OptionTerm tree and renders such a tree as readable text.
 * Parse creates a root group and fills it through ParseGroup. ParseGroup walks the XML, parsing
 * leaves with ParseOptionTerm and recursing into Group and ProductsTermGroup elements through
 * subtree readers. GenerateOptionTermString walks the tree in the same order of sibling operators
 * as the XML. It writes option names, comparison words and quoted values, with the And, Or,
 * IsOneOf and IsNotOneOf texts taken from ServerResources.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Resources.Strings;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;

    internal static class OptionTermHelper
    {
        public static OptionTerm Parse(ApplicabilityDataObject applicabilityData, ConvertApplicabilityContext context)
        {
            // The reader is disposed when parsing ends, whether it succeeded or failed.
            using (var reader = XmlReader.Create(new StringReader(applicabilityData.Conditions)))
            {
                var rootGroup = new OptionTerm { IsGroup = true };
                try
                {
                    ParseGroup(reader, rootGroup);

                }
                catch (Exception)
                {
                    context.NotConvertedData.Add(applicabilityData.DataObject.Key.Guid);
                    return null;
                }
                return rootGroup;
            }
        }

        public static string GenerateOptionTermString(OptionTerm optionTerm, Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            var builder = CacheStringBuilder.GetBuilder();
            AppendGroupString(optionTerm, optionTerm.Terms, builder, optionValuesDictionary);
            return builder.ToString();
        }

        private static void ParseGroup(XmlReader reader, OptionTerm parentGroup)
        {
            // The first Read positions the reader on the element that owns this subtree. That
            // element is not processed again as one of its own children.
            reader.Read(); // Conditions

            OptionTerm term;

            while (reader.Read())
            {
                // Text, whitespace and end tags are skipped, and element names other than those
                // below are ignored.
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (reader.Name == "OptionTerm")
                {
                    term = new OptionTerm();
                    ParseOptionTerm(reader.ReadSubtree(), term);
                    parentGroup.Terms.Add(term);
                }
                else if (reader.Name == "Group" || reader.Name == "ProductsTermGroup")
                {
                    var group = new OptionTerm
                    {
                        IsGroup = true,
                        LogicalOperator = GetLogicalOperator(reader.GetAttribute("LogicalOperator")),
                    };

                    ParseProductGuids(group, reader.GetAttribute("Products"));

                    ParseGroup(reader.ReadSubtree(), group);

                    parentGroup.Terms.Add(group);
                }
            }
        }

        private static void ParseOptionTerm(XmlReader reader, OptionTerm term)
        {
            reader.Read(); // Conditions

            // A missing or unparseable Option leaves Guid.Empty, and OptionTerm.WriteTerm later
            // drops such a leaf.
            if (Guid.TryParse(reader.GetAttribute("Option"), out Guid guid))
                term.Option = guid;

            term.Operator = reader.GetAttribute("Operator");
            term.LogicalOperator = GetLogicalOperator(reader.GetAttribute("LogicalOperator"));
            // A Value attribute and Value child elements may both be present, and their Guids are
            // combined in document order.
            if (Guid.TryParse(reader.GetAttribute("Value"), out guid))
                term.Values.Add(guid);

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (reader.Name == "Value")
                {
                    // Read moves from the Value element to its text. An empty element or text that
                    // is not a Guid adds nothing.
                    if (reader.Read() && Guid.TryParse(reader.Value, out guid))
                        term.Values.Add(guid);
                }
            }
        }

        private static string GetLogicalOperator(string value)
        {
            // Only null or the exact text "And" gives And; "and", an empty string or any other
            // text gives Or.
            if ((value == null) || (value == "And"))
            {
                return "And";
            }

            return "Or";
        }

        private static void ParseProductGuids(OptionTerm group, string guidsString)
        {
            if (guidsString.IsNullOrEmpty())
                return;

            // The list is comma-separated and unparseable entries are dropped, so "g1,,g2" adds
            // two Guids.
            var guidStrings = guidsString.Split(",", StringSplitOptions.None);
            foreach (var guidString in guidStrings)
            {
                if (Guid.TryParse(guidString, out var guid))
                    group.Products.Add(guid);
            }
        }

        private static void AppendGroupString(
            OptionTerm parent,
            List<OptionTerm> terms,
            StringBuilder builder,
            Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            for (var i = 0; i < terms.Count; i++)
            {
                var term = terms[i];

                // Skip the first iteration.
                if (i > 0)
                {
                    // The current term's LogicalOperator joins it to the previous sibling, written
                    // as the localized And or Or word with a space on each side.
                    builder.Append(GetLogicalOperationString(term.LogicalOperator));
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

        private static string GetLogicalOperationString(string logicalOperator)
        {
            return logicalOperator == "And" ? " " + ServerResources.Strings.Texts.AndText + " " : $" {ServerResources.Strings.Texts.OrText} ";
        }

        private static void AppendTermString(OptionTerm optionTerm, StringBuilder builder, Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            // A leaf with no values writes nothing.
            if (optionTerm.Values.IsEmpty())
                return;
            if (optionTerm.Operator == "IsOneOf")
            {
                AppendValuesString(builder, optionTerm.Values, optionValuesDictionary, false);
            }
            else if (optionTerm.Operator == "IsNotOneOf")
            {
                AppendValuesString(builder, optionTerm.Values, optionValuesDictionary, true);
            }
            else if (optionTerm.Operator == "NotEqual")
            {
                builder.Append(GetValueString(optionTerm.Values.First(), optionValuesDictionary, true));
            }
            else
            {
                builder.Append(GetValueString(optionTerm.Values.First(), optionValuesDictionary, false));
            }
        }

        private static string AppendValuesString(
            StringBuilder builder,
            List<Guid> valueGuids,
            Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary,
            bool inverse)
        {
            // Dictionary entries whose key is in valueGuids are grouped by option name, giving one
            // "Name IsOneOf 'a, b'" phrase per option. The order follows the dictionary, not
            // valueGuids, and Guids absent from the dictionary are left out.
            var optionValueObjects = optionValuesDictionary.Where(kv => valueGuids.Contains(kv.Key));

            foreach (var grouping in optionValueObjects.GroupBy(kv => kv.Value.OptionName))
            {
                if (inverse)
                {
                    builder.Append(grouping.Key + " " + ServerResources.Strings.Texts.IsNotOneOf + " ");
                }
                else
                {
                    builder.Append(grouping.Key + " " + ServerResources.Strings.Texts.IsOneOf + " ");
                }

                builder.Append("'");

                foreach (var optionObject in grouping)
                {
                    if (optionValuesDictionary.TryGetValue(optionObject.Key, out var optionValueRef))
                    {
                        builder.Append(optionValueRef.Value + ", ");
                    }
                }
                // Removes the trailing ", " after the last value; for example "'a, b, " becomes
                // "'a, b".
                builder.Replace(", ", "", builder.Length - 2, 2);

                builder.Append("'");
            }

            // Returns the whole builder text, not just this phrase; AppendTermString ignores the
            // result.
            return builder.ToString();
        }

        private static string GetValueString(Guid valueGuid, Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary, bool inverse)
        {
            // An unknown Guid yields an empty string, so the term writes nothing.
            if (!optionValuesDictionary.TryGetValue(valueGuid, out var optionValueRef))
                return string.Empty;
            var conditionSign = inverse == true ? "!=" : "=";
            // For option "Color" and value "Red" with inverse set, the result is "Color != 'Red'".
            return optionValueRef.OptionName + " " + conditionSign + " '" + optionValueRef.Value + "'";
        }
    }
}

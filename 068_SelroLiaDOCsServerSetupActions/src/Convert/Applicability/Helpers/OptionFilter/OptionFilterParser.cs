/*
 * Turns a tree of option terms into a list of option-value sets in disjunctive normal form, where
 * each set holds values that must all match and the sets are alternatives. The constructor
 * flattens the terms into a string that uses control-character symbols for OR, AND, NOT and
 * grouping, with each value's text taken from the supplied dictionary.
 * GetOptionValueCodesCollection then parses that string with recursive descent into LogicalNode
 * trees and converts them to DNF. It writes the DNF back to a string and splits it first on OR and
 * then on AND. A parse error marks the data object as not converted instead of throwing.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree.Base;

    internal class OptionFilterParser
    {
        public static readonly char LogicalOrSymbol = '\u001a';
        public static readonly char LogicalAndSymbol = '\u001b';
        public static readonly char LogicalNotSymbol = '\u001c';
        public static readonly char StartGroupSymbol = '\u001d';
        public static readonly char EndGroupSymbol = '\u001e';
        public static readonly char EmptySymbol = '\0';
        private readonly string _expression;
        /// <summary>
        /// Read cursor into _expression that the parse methods share. It only moves forward and is
        /// never reset, so each instance can parse its expression only once.
        /// </summary>
        private int _currentPosition;
        /// <summary>
        /// Characters that end a variable name. EmptySymbol is included because GetCurrentChar
        /// returns it past the end of the expression, so a name always stops at end of input.
        /// </summary>
        private HashSet<char> _specialSymbols;

        public OptionFilterParser(OptionTerm optionTerm, Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            _expression = GenerateOptionExpressionString(optionTerm, optionValuesDictionary);
            _currentPosition = 0;
            _specialSymbols = new HashSet<char>()
            {
                LogicalOrSymbol,
                LogicalAndSymbol,
                LogicalNotSymbol,
                StartGroupSymbol,
                EndGroupSymbol,
                EmptySymbol,
            };
        }

        /// <summary>
        /// An empty expression gives an empty list without parsing. Any exception from parsing or
        /// DNF conversion is caught, the object's key is added to context.NotConvertedData, and an
        /// empty list is returned.
        /// </summary>
        public List<HashSet<string>> GetOptionValueCodesCollection(ApplicabilityDataObject applicabilityData, ConvertApplicabilityContext context)
        {
            if (_expression.IsNullOrEmpty())
                return new List<HashSet<string>>();
            try
            {
                var dnfCollection = CreateDisjunctiveNormalForm();
                var dnfSb = CacheStringBuilder.GetBuilder();
                dnfCollection.Append(dnfSb);
                var dnfString = CacheStringBuilder.GetString(dnfSb);
                return GetConjuctions(dnfString);
            }
            catch (Exception)
            {
                context.NotConvertedData.Add(applicabilityData.DataObject.Key.Guid);
                return new List<HashSet<string>>();
            }

        }

        /// <summary>
        /// Relies on the DNF string having OR only between conjunctions and AND only inside them.
        /// For example "a AND b OR a AND a" gives [{a, b}, {a}], because the set drops the repeated
        /// a. A negated literal keeps its NOT symbol as the first character of its string.
        /// </summary>
        private static List<HashSet<string>> GetConjuctions(string normalizedExpressionString)
        {
            var result = new List<HashSet<string>>();
            var disjuncts = normalizedExpressionString.Split(LogicalOrSymbol).ToList();
            foreach (var dis in disjuncts)
            {
                var curr = new HashSet<string>();
                var conjuncts = dis.Split(LogicalAndSymbol);
                foreach (var con in conjuncts)
                {
                    if (!curr.Contains(con))
                    {
                        curr.Add(con);
                    }
                }
                result.Add(curr);
            }
            return result;
        }

        private LogicalNode CreateDisjunctiveNormalForm()
        {
            return CreateOrNode().TransferToDNF();
        }

        /// <summary>
        /// Lowest precedence: reads AND-terms joined by OR and folds them left-associatively, so
        /// a|b|c becomes Or(Or(a, b), c).
        /// </summary>
        private LogicalNode CreateOrNode()
        {
            var left = CreateAndNode();
            while (IsMatchSymbol(LogicalOrSymbol))
            {
                var right = CreateAndNode();
                left = new OrNode(left, right);
            }

            return left;
        }

        /// <summary>
        /// Binds tighter than OR, so a|b&amp;c parses as Or(a, And(b, c)).
        /// </summary>
        private LogicalNode CreateAndNode()
        {
            var left = CreateNotNode();
            while (IsMatchSymbol(LogicalAndSymbol))
            {
                var right = CreateNotNode();
                left = new AndNode(left, right);
            }
            return left;
        }

        /// <summary>
        /// Accepts at most one NOT before an operand. A second NOT reaches
        /// CreateExpressionVaribleNode as an empty name and throws, which is why
        /// GenerateOptionExpressionString removes doubled NOT symbols.
        /// </summary>
        private LogicalNode CreateNotNode()
        {
            if (IsMatchSymbol(LogicalNotSymbol))
            {
                var child = CreateExpressionVaribleNode();
                return new NotNode(child);
            }

            return CreateExpressionVaribleNode();
        }

        /// <summary>
        /// A group start recurses into a full OR expression and requires the matching end symbol.
        /// Otherwise it collects characters up to the next special symbol as a variable name. An
        /// empty name, for example one from a value GUID missing in the dictionary, throws
        /// FormatException.
        /// </summary>
        private LogicalNode CreateExpressionVaribleNode()
        {
            if (IsMatchSymbol(StartGroupSymbol))
            {
                var expression = CreateOrNode();
                if (!IsMatchSymbol(EndGroupSymbol))
                {
                    throw new FormatException("expression");
                }
                return expression;
            }

            var value = new StringBuilder();

            while (!_specialSymbols.Contains(GetCurrentChar()))
            {
                value.Append(GetCurrentChar());
                _currentPosition++;
            }

            var variableName = value.ToString();
            if (variableName.IsEmpty())
            {
                throw new FormatException("variableName");
            }

            return new LogicalVariableNode(variableName);
        }

        /// <summary>
        /// Consumes the current character only when it matches, so a mismatch leaves the cursor
        /// where it was for the caller to try another symbol.
        /// </summary>
        private bool IsMatchSymbol(char symbor)
        {
            if (GetCurrentChar() == symbor)
            {
                _currentPosition++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns EmptySymbol at or past the end, so the parse loops stop there instead of
        /// indexing out of range.
        /// </summary>
        private char GetCurrentChar()
        {
            if (_currentPosition >= _expression.Length)
            {
                return EmptySymbol;
            }
            else
            {
                return _expression[_currentPosition];
            }
        }

        private static string GenerateOptionExpressionString(
            OptionTerm optionTerm,
            Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            var builder = CacheStringBuilder.GetBuilder();
            AppendGroupString(optionTerm, optionTerm.Terms, builder, optionValuesDictionary);
            // Removes each adjacent pair of NOT symbols, since two negations cancel and the parser
            // accepts only one NOT per operand.
            return CacheStringBuilder.GetString(builder.Replace($"{LogicalNotSymbol}{LogicalNotSymbol}", string.Empty));
        }

        /// <summary>
        /// Each term after the first is joined to the one before it by its own LogicalOperator, so
        /// the first term's operator is never read. Group terms are wrapped in group symbols and
        /// handled recursively to any depth.
        /// </summary>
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
                    builder.Append(GetLogicalOperatorString(term.LogicalOperator));
                }

                if (term.IsGroup)
                {
                    builder.Append(StartGroupSymbol);
                    AppendGroupString(term, term.Terms, builder, optionValuesDictionary);
                    builder.Append(EndGroupSymbol);
                }
                else
                {
                    AppendTermString(term, builder, optionValuesDictionary);
                }
            }
        }

        private static char GetLogicalOperatorString(string logicalOperator)
        {
            // Only the exact string "And" yields AND. Any other value, including null, yields OR.
            return logicalOperator == "And" ? LogicalAndSymbol : LogicalOrSymbol;
        }

        /// <summary>
        /// A term with no values appends nothing. IsOneOf and IsNotOneOf use every value, while
        /// NotEqual and any other operator use only the first value. NotEqual puts NOT directly
        /// before that single value.
        /// </summary>
        private static void AppendTermString(OptionTerm optionTerm, StringBuilder builder, Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary)
        {
            if (optionTerm.Values.IsEmpty())
                return;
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
                builder.Append(LogicalNotSymbol).Append(GetValueString(optionTerm.Values.First(), optionValuesDictionary));
            }
            else
            {
                builder.Append(GetValueString(optionTerm.Values.First(), optionValuesDictionary));
            }
        }

        /// <summary>
        /// Writes the values as an OR group, for example three values give (v1|v2|v3), and with
        /// inverse the group is preceded by NOT. The callers never pass an empty list, because
        /// AppendTermString returns early for a term with no values.
        /// </summary>
        private static StringBuilder AppendValues(
            StringBuilder builder,
            List<Guid> values,
            Dictionary<Guid, (string Value, string OptionName)> optionValuesDictionary,
            bool inverse = false)
        {
            if (inverse)
            {
                builder.Append(LogicalNotSymbol);
            }
            builder.Append(StartGroupSymbol); // Start group.
            for (var i = 0; i < values.Count; i++)
            {
                builder.Append(GetValueString(values[i], optionValuesDictionary));
                if (i < values.Count - 1)
                {
                    builder.Append(LogicalOrSymbol);
                }
            }
            builder.Append(EndGroupSymbol); // End group.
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
            // A GUID that is missing from the dictionary yields an empty string, which later makes
            // the parse fail on an empty variable name.
            return optionValuesDictionary.GetDictValueOrDefault(valueGuid, (Value: string.Empty, OptionName: string.Empty)).Value;
        }
    }
}

/*
 * Turns an options filter into a list of conjunctions of option value codes, that is, an OR of
 * ANDs. The constructor encodes the filter's nested term groups as one string in which private
 * separator characters stand for OR, AND, NOT and grouping. GetOptionValueCodesCollection parses
 * that string with recursive descent into a logical node tree, converts the tree with
 * TransferToDNF and writes it back as text. It then splits the text on the OR and AND separators
 * into lists of codes. The parser keeps its position in _currentPosition, which the descent
 * methods advance as they consume characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree.Base;
using SelroLia.DOCs.Model.Search;

using static SelroLia.DOCs.Common.CacheStringBuilder;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators
{
    internal class OptionFilterParser
    {
        #region SpecialSymbols
        public static readonly char LogicalOrSymbol = '\u001A';
        public static readonly char LogicalAndSymbol = '\u001B';
        public static readonly char LogicalNotSymbol = '\u001C';
        public static readonly char StartGroupSymbol = '\u001D';
        public static readonly char EndGroupSymbol = '\u001E';
        public static readonly char EmptySymbol = '\0';
        #endregion

        public OptionFilterParser(OptionsFilter optionFilter)
        {
            _expression = GenerateOptionExpressionString(optionFilter);
            _currentPosition = 0;
            _specialSymbols = new List<char>()
            {
                LogicalOrSymbol,
                LogicalAndSymbol,
                LogicalNotSymbol,
                StartGroupSymbol,
                EndGroupSymbol,
                EmptySymbol
            };
        }

        /// <summary>
        /// An empty encoded expression gives an empty list without parsing.
        /// </summary>
        public List<List<string>> GetOptionValueCodesCollection()
        {
            if (_expression.IsNullOrEmpty())
            {
                return new List<List<string>>();
            }

            var node = CreateDisjunctiveNormalForm();

            var expressionString = GetBuilder();
            node.Append(expressionString);

            return GetConjuctions(CacheStringBuilder.GetString(expressionString));
        }

        /// <summary>
        /// Splits on OR to get the conjunctions, then splits each on AND, keeping the first
        /// occurrence of a repeated code. For example, "a AND b AND a OR c" gives [[a, b], [c]].
        /// Repeated conjunctions are kept.
        /// </summary>
        private static List<List<string>> GetConjuctions(string normalizedExpressionString)
        {
            var conjunctions = new List<List<string>>();
            foreach (string conjunction in normalizedExpressionString.Split(LogicalOrSymbol).ToList())
            {
                var conjunctionValueCodes = new List<string>();
                foreach (string atom in conjunction.Split(LogicalAndSymbol))
                {
                    if (!conjunctionValueCodes.Contains(atom))
                    {
                        conjunctionValueCodes.Add(atom);
                    }
                }
                conjunctions.Add(conjunctionValueCodes);
            }

            return conjunctions;
        }

        private LogicalNode CreateDisjunctiveNormalForm()
        {
            var orNode = CreateOrNode();
            return orNode.TransferToDNF();
        }

        /// <summary>
        /// OR has the lowest precedence and chains to the left, so "a OR b OR c" becomes Or(Or(a,
        /// b), c).
        /// </summary>
        private LogicalNode CreateOrNode()
        {
            var rightNode = CreateAndNode();
            while (IsMatchSymbol(LogicalOrSymbol))
            {
                var node = CreateAndNode();
                rightNode = new OrNode(rightNode, node);
            }

            return rightNode;
        }

        /// <summary>
        /// AND binds tighter than OR, so "a OR b AND c" becomes Or(a, And(b, c)).
        /// </summary>
        private LogicalNode CreateAndNode()
        {
            var rightNode = CreateNotNode();
            while (IsMatchSymbol(LogicalAndSymbol))
            {
                var node = CreateNotNode();
                rightNode = new AndNode(rightNode, node);
            }

            return rightNode;
        }

        /// <summary>
        /// NOT applies to one variable or one bracketed group only. Double negations were already
        /// removed while the string was built.
        /// </summary>
        private LogicalNode CreateNotNode()
        {
            if (IsMatchSymbol(LogicalNotSymbol))
            {
                return new NotNode(CreateExpressionVaribleNode());
            }
            return CreateExpressionVaribleNode();
        }

        /// <summary>
        /// A bracketed group restarts parsing at the OR level and must be closed, or a
        /// FormatException is thrown. Otherwise the characters up to the next special symbol or the
        /// end form a variable name, and an empty name also throws FormatException.
        /// </summary>
        private LogicalNode CreateExpressionVaribleNode()
        {
            if (IsMatchSymbol(StartGroupSymbol))
            {
                var node = CreateOrNode();
                if (!IsMatchSymbol(EndGroupSymbol))
                {
                    throw new FormatException("expression");
                }

                return node;
            }

            var buffer = new StringBuilder();
            while (!_specialSymbols.Contains(GetCurrentChar()))
            {
                buffer.Append(GetCurrentChar());
                _currentPosition++;
            }

            var variableName = buffer.ToString();
            if (variableName.IsEmpty())
            {
                throw new FormatException(nameof(variableName));
            }

            return new LogicalVariableNode(variableName);
        }

        /// <summary>
        /// Advances the cursor only when the current character matches, so a failed test consumes
        /// nothing.
        /// </summary>
        private bool IsMatchSymbol(char symbor)
        {
            if (GetCurrentChar() != symbor)
            {
                return false;
            }
            _currentPosition++;

            return true;
        }

        /// <summary>
        /// Returns the empty symbol past the end. Because that symbol is in _specialSymbols, a
        /// variable name read at the end of the text stops there.
        /// </summary>
        private char GetCurrentChar()
        {
            if (_currentPosition >= _expression.Length)
            {
                return EmptySymbol;
            }
            return _expression[_currentPosition];
        }

        private static string GenerateOptionExpressionString(OptionsFilter optionsFilter)
        {
            var builder = GetBuilder();
            AppendGroupString(optionsFilter.Terms, builder);

            // Removes each pair of adjacent NOT symbols, so NOT NOT a becomes a.
            return CacheStringBuilder.GetString(builder.Replace($"{LogicalNotSymbol}{LogicalNotSymbol}", ""));
        }

        /// <summary>
        /// Each item after the first is preceded by its own logical operator, and the first item's
        /// operator is ignored. Nested groups are enclosed in start and end group symbols.
        /// </summary>
        private static void AppendGroupString(TermGroup termGroup, StringBuilder builder)
        {
            for (var i = 0; i < termGroup.Count; i++)
            {
                var item = termGroup[i];
                if (i > 0)
                {
                    builder.Append(GetLogicalOperator(item.LogicalOperator));
                }

                if (item.IsGroup)
                {
                    builder.Append(StartGroupSymbol);
                    AppendGroupString(item.AsGroup, builder);
                    builder.Append(EndGroupSymbol);
                }
                else
                {
                    AppendTermString(item.AsTerm, builder);
                }
            }
        }

        /// <summary>
        /// Every operator other than And is encoded as OR.
        /// </summary>
        private static char GetLogicalOperator(LogicalOperator logicalOperator) => logicalOperator switch
        {
            LogicalOperator.And => LogicalAndSymbol,
            _ => LogicalOrSymbol,
        };

        /// <summary>
        /// IsOneOf and IsNotOneOf with a list value become a bracketed OR of the values, negated
        /// for IsNotOneOf. NotEqual becomes NOT value. Any other operator, or a one-of operator
        /// without a list value, writes the value on its own. Items that are not OptionTerm write
        /// nothing.
        /// </summary>
        private static void AppendTermString(TermGroupItem item, StringBuilder builder)
        {
            if (item is not OptionTerm term)
            {
                return;
            }

            var operatorType = term.Operator;
            if (operatorType == ComparisonOperator.IsOneOf)
            {
                if (term.Value is System.Collections.IList values)
                {
                    AppendValues(builder, values);
                    return;
                }
            }

            if (operatorType == ComparisonOperator.IsNotOneOf)
            {
                if (term.Value is System.Collections.IList values)
                {
                    AppendValues(builder, values, true);
                    return;
                }
            }

            if (operatorType == ComparisonOperator.NotEqual)
            {
                builder.Append(LogicalNotSymbol).Append(term.Value);
                return;
            }

            builder.Append(term.Value);
        }

        /// <summary>
        /// For example, the values a, b and c with inverse set give NOT (a OR b OR c). An empty
        /// list gives an empty group, which the parser rejects with FormatException.
        /// </summary>
        private static StringBuilder AppendValues(StringBuilder builder, System.Collections.IList values, bool inverse = false)
        {
            if (inverse)
            {
                builder.Append(LogicalNotSymbol);
            }

            builder.Append(StartGroupSymbol);
            for (var i = 0; i < values.Count; i++)
            {
                builder.Append(values[i]);
                if (i < values.Count - 1)
                {
                    builder.Append(LogicalOrSymbol);
                }
            }
            builder.Append(EndGroupSymbol);

            return builder;
        }


        private readonly List<char> _specialSymbols;
        private readonly string _expression;
        private int _currentPosition;
    }
}

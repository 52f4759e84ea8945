using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter;
using Xunit;

namespace SelroLia.DOCs.Tests.Part068
{
    // The option filter of the applicability conversion: an option condition (groups of terms
    // joined by And/Or, IsOneOf/IsNotOneOf/NotEqual) is parsed and brought to disjunctive normal
    // form, one set of value codes per disjunct.
    public class OptionFilterParserTests
    {
        static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), C = Guid.NewGuid();

        static readonly Dictionary<Guid, (string Value, string OptionName)> Codes = new Dictionary<Guid, (string Value, string OptionName)>
        {
            { A, ("A", "Colour") }, { B, ("B", "Colour") }, { C, ("C", "Size") },
        };

        static OptionTerm Term(string logicalOperator, string op, params Guid[] values)
        {
            var term = new OptionTerm { LogicalOperator = logicalOperator, Operator = op, Option = Guid.NewGuid() };
            term.Values.AddRange(values);
            return term;
        }

        static List<string> Sets(OptionTerm root) =>
            new OptionFilterParser(root, Codes).GetOptionValueCodesCollection(null, null)
                .Select(set => string.Join("&", set.OrderBy(s => s, StringComparer.Ordinal).Select(s => s.Replace(OptionFilterParser.LogicalNotSymbol, '!'))))
                .OrderBy(s => s, StringComparer.Ordinal)
                .ToList();

        [Fact]
        public void OneOfAndNotEqual_GivesOneConjunctionPerValue()
        {
            // (A or B) and not C
            var root = new OptionTerm { IsGroup = true };
            root.Terms.Add(Term(null, "IsOneOf", A, B));
            root.Terms.Add(Term("And", "NotEqual", C));

            Assert.Equal(new[] { "!C&A", "!C&B" }, Sets(root));
        }

        [Fact]
        public void NotOneOf_IsNegatedIntoOneConjunction_AndOrSplitsDisjuncts()
        {
            // not (A or B), or C
            var root = new OptionTerm { IsGroup = true };
            root.Terms.Add(Term(null, "IsNotOneOf", A, B));
            root.Terms.Add(Term("Or", "Equal", C));

            Assert.Equal(new[] { "!A&!B", "C" }, Sets(root));
        }
    }
}

/*
 * Grouping rule whose text places the shared rule text in braces after localized words. Clone
 * wraps a clone of Value, so Value must be set.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Data.Search.Rules
{
    [DataContract]
    public class GroupingSearchRule : SearchRule, IBySearchFieldSearchRule
    {
        public override string ToString()
        {
            return $"[{Texts.GroupingText} {Texts.TillText} {{{base.ToString()}}}]";
        }

        public override object Clone()
        {
            return new GroupingSearchRule { Value = (Operand)Value.Clone() };
        }

        /// <summary>
        /// Returns null when Value is not a SearchField.
        /// </summary>
        SearchField IBySearchFieldSearchRule.GetValue() => Value as SearchField;
    }
}

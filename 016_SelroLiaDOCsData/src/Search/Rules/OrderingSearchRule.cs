/*
 * Sorting rule over the field held in Value. It sorts ascending unless Descending is set. Clone
 * copies the flag and clones Value.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Data.Search.Rules
{
    [DataContract]
    public class OrderingSearchRule : SearchRule, IBySearchFieldSearchRule
    {
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual bool Descending { get; set; }

        /// <summary>
        /// Maps the flag to one of two orders, so this property never yields Unspecified and
        /// SortOrderHelper.GetText never returns an empty string for it.
        /// </summary>
        public SortOrder SortOrder => Descending ? SortOrder.Descending : SortOrder.Ascending;

        public override string ToString()
        {
            return $"[{(Descending ? Texts.SortDescending : Texts.SortAscending)} {Texts.TillText} {{{base.ToString()}}}]";
        }

        public override object Clone()
        {
            return new OrderingSearchRule { Descending = Descending, Value = (Operand)Value.Clone() };
        }

        /// <summary>
        /// Returns null when Value is some other kind of operand.
        /// </summary>
        SearchField IBySearchFieldSearchRule.GetValue() => Value as SearchField;
    }
}

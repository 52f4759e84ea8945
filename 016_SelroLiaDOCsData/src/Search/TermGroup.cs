/*
 * Holds a node of a search-condition tree whose children, nested groups or SearchTerm leaves, are
 * joined by one logical operator. The query methods GetGroups, GetParameters, GetTerms,
 * GetTermGroups and ContainsGroup recurse by delegating to each child and combining the results.
 * The copy constructor deep-copies the node by asking every child to Clone itself with the new
 * group as owner. AddTerm and Add create Items lazily. ToString and the copy constructor accept a
 * null Items, while the traversal methods and GetHashCode enumerate it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data.Search.Rules;

namespace SelroLia.DOCs.Data.Search
{
    [DataContract]
    public class TermGroup : TermGroupItem
    {
        public TermGroup(TermGroupItemType itemType = TermGroupItemType.Default) : base(itemType)
        { }

        public TermGroup(TermGroup source, TermGroup owner) : base(source, owner)
        {
            Operator = source.Operator;

            // Nothing is cloned while source.Items is null.
            if (source.Items != null) foreach (TermGroupItem item in source.Items) item.Clone(this);

            var searchRules = source.SearchRules;

            if (!searchRules.IsNullOrEmpty())
            {
                // Each rule is cloned, so the copy and the source hold separate SearchRule
                // instances; the cast is needed because the Clone result is treated as a more
                // general type.
                SearchRules = searchRules.Select(x => (SearchRule)x.Clone()).ToList();
            }
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual List<TermGroupItem> Items { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual LogicalOperator Operator { get; set; }

        /// <summary>
        /// Unwraps chains of single-child groups; for example, an Or group whose only child is an
        /// And group with two terms reports And.
        /// </summary>
        public LogicalOperator DynamicOperator
		{
            get
            {
                if (Items != null && Items.Count == 1 && Items[0].IsGroup && Items[0] is TermGroup group)
                {
                    return group.DynamicOperator;
                }
                return Operator;
            }
        }

        public override bool IsGroup => true;

        public override string ToString()
        {
            if (Items.IsNullOrEmpty())
            {
                return string.Empty;
            }

            // Joins the child strings with the operator text upper-cased and padded by spaces; for
            // example, children x and y with an operator whose text is Or give "x OR y".
            string value = string.Join<TermGroupItem>($" {Operator.EnumToString().ToUpper()} ", Items);

            if (!Not)
            {
                return value;
            }

            // A negated group is wrapped by the base NotTextTemplate.
            return string.Format(NotTextTemplate, value);
        }

        public override IEnumerable<int> GetGroups()
        {
            return Items.SelectMany(item => item.GetGroups());
        }

        public override IEnumerable<int> GetParameters()
        {
            return Items.SelectMany(item => item.GetParameters());
        }

        public override bool ContainsGroup(int groupId)
        {
            return Items.Any(item => item.ContainsGroup(groupId));
        }

        public SearchTerm AddTerm(int groupId, SystemFields field, OperationType operation, object value)
        {
            // System fields are stored as negative parameter ids; for example, a field whose value
            // is 3 becomes parameterId -3.
            return AddTerm(groupId: groupId, parameterId: -(int)field, operation, value);
        }

        /// <summary>
        /// The field path holds only groupId, and a missing Items list is created with room for one
        /// item before the term is appended.
        /// </summary>
        public SearchTerm AddTerm(int groupId, int parameterId, OperationType operation, object value)
        {
            // Any IEnumerable becomes a list operand; string is IEnumerable too but is kept as a
            // single value.
            var term = new SearchTerm
            {
                First = new SearchField
                {
                    PathToParameter = new List<int>(1) { groupId },
                    ParameterId = parameterId
                },
                Operation = operation,
                Second = value is System.Collections.IEnumerable enumerable && !(value is string) ? new ValueListOperand
                {
                    Values = DynamicData.Create(
                        ObjectHelper.CastListTypeOrNull(enumerable, type: GetDefaultListType(enumerable)))
                } : (Operand)ValueOperand.Create(value)
            };

            (Items ?? (Items = new List<TermGroupItem>(capacity: 1))).Add(term);

            return term;
        }

        /// <summary>
        /// Uses the generic element type when there is one; a non-generic collection or an object
        /// element type falls back to int.
        /// </summary>
        private static Type GetDefaultListType(System.Collections.IEnumerable enumerable)
        {
            Type elementType = enumerable.GetType().GetGenericArgumentType();

            if (elementType != null && elementType != typeof(object))
            {
                return elementType;
            }

            return typeof(int);
        }

        public override IEnumerable<SearchTerm> GetTerms()
        {
            // Items.Count is only the starting capacity, because nested groups can add several
            // terms each.
            var result = new List<SearchTerm>(Items.Count);

            foreach (var item in Items)
            {
                result.AddRange(item.GetTerms());
            }

            return result;
        }

        public override IEnumerable<TermGroup> GetTermGroups()
        {
            var groups = new List<TermGroup>(Items.Count);

            foreach (var group in Items.OfType<TermGroup>())
            {
                groups.Add(group);
                // Each nested group is listed before its own descendants, which gives a
                // depth-first pre-order of all groups.
                groups.AddRange(group.GetTermGroups());
            }

            return groups;
        }

        public override TermGroupItem Clone(TermGroup owner)
        {
            return new TermGroup(source: this, owner: owner);
        }

        public void Add(TermGroupItem item)
        {
            // A null child is rejected here so that later traversals never call members on a null
            // item.
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            (Items ?? (Items = new List<TermGroupItem>())).Add(item);
        }

        public override int GetHashCode()
        {
            int hashCode = 0;

            // Child hashes are combined with XOR, so the order of the children does not change the
            // result, and an empty list gives 0.
            foreach (var item in Items)
            {
                hashCode ^= item.GetHashCode();
                hashCode ^= (int)Operator;
            }

            return hashCode;
        }
    }
}

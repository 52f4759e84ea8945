/*
 * Collects the terms of a condition tree that select a single object: an Equal comparison of one
 * of the given system fields with an int or Guid value. The search descends only through groups
 * joined by AND or holding a single item, and returns the first match in depth-first order.
 * FindAllSingleObjectSelection repeats that search with a growing exclusion list until nothing
 * more is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Database.Terms
{
    public static class TermsExtensions
    {
        /// <summary>
        /// A term is returned when it is not excluded and fn accepts it; any null argument gives
        /// null.
        /// </summary>
        private static TermGroupItem FindSpecialItem(
            this TermGroupItem item,
            List<TermGroupItem> excludeItems,
            Func<SearchTerm, bool> fn)
        {
            if (item == null || fn == null || excludeItems == null)
                return null;

            var term = item.IsTerm ? item as SearchTerm : null;

            if (term != null && !excludeItems.Contains(term) && fn(term))
                return term;

            var group = item.IsGroup ? item as TermGroup : null;

            if (group != null)
            {
                // Under OR or another non-AND operator with several items, a match would not hold
                // for the whole group, so such groups are not searched.
                if (group.Items.Count > 1 && group.Operator != LogicalOperator.AND)
                    return null;

                foreach (var subItem in group.Items)
                {
                    var t = FindSpecialItem(subItem, excludeItems, fn);

                    if (t != null)
                        return t;
                }

                foreach (var subItem in group.Items)
                {
                    var t = FindSpecialItem(subItem, excludeItems, fn);

                    if (t != null)
                        return t;
                }
            }

            return null;
        }

        /// <summary>
        /// A match needs a SearchTerm whose first operand is a system SearchField listed in
        /// checkFields, with the Equal operation. Its second operand must be a ValueOperand holding
        /// a value of type int or Guid. No check fields means false.
        /// </summary>
        private static bool WithSingleObjectSelection(
            TermGroupItem item,
            params SystemFields[] checkFields)
        {
            if (item == null || checkFields.Length == 0)
                return false;

            var seachTerm = item.IsTerm ? item as SearchTerm : null;

            if (!(seachTerm?.First is SearchField field) ||
                seachTerm.Operation != OperationType.Equal)
            {
                return false;
            }

            if (!field.IsSystem || !checkFields.Contains(field.SystemField))
                return false;

            if (!(seachTerm.Second is ValueOperand valueOperand) || !valueOperand.IsValue)
                return false;

            var type = valueOperand.Value?.DataType;
            if ( type != typeof(int) && type != typeof(Guid))
                return false;

            return true;
        }

        private static TermGroupItem FindSingleObjectSelection(
            this TermGroupItem item,
            List<TermGroupItem> excludeItems,
            params SystemFields[] checkFields)
        {
            if (item == null)
                return null;

            return FindSpecialItem(
                item,
                excludeItems,
                x => WithSingleObjectSelection(x, checkFields));
        }

        /// <summary>
        /// Each pass returns a new match, since earlier ones are excluded. For an AND group with
        /// two matching terms and one other term, the passes return the first match, then the
        /// second, then null, giving a list of two.
        /// </summary>
        public static List<TermGroupItem> FindAllSingleObjectSelection(
            this TermGroupItem item,
            params SystemFields[] checkFields)
        {
            var result = new List<TermGroupItem>();

            while (true)
            {
                var term = FindSingleObjectSelection(item, result, checkFields);

                if (term == null)
                    break;

                result.Add(term);
            }

            return result;
        }
    }
}

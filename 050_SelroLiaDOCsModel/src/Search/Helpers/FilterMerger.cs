/*
 * Combines two search filters that share one master group into a new filter, joining their terms
 * with a chosen logical operator. Merge handles empty inputs, copies variables and search rules
 * from both filters, then sends the terms through MergeTerms, which picks a strategy by whether
 * each filter's top-level terms use the Else operator. Terms whose path leads straight into a
 * configuration or load-options group are split off and cloned first, ahead of the ordinary merge,
 * using two complementary predicates. CloneFilterTerms does the actual copying and drops groups
 * that end up empty.
 */
namespace SelroLia.DOCs.Model.Search.Helpers
{
    using System;
    using System.Linq;

    using SelroLia.DOCs.Model.Search.Path;
    using SelroLia.DOCs.Resources.Strings;
    using SelroLia.DOCs.Common.Extensions;

    internal static class FilterMerger
    {
        public static Filter Merge(Filter firstFilter, Filter secondFilter, LogicalOperator logicalOperator = LogicalOperator.And)
        {
            // A filter counts as empty when it is null, has no master group or has no terms; if
            // the first is empty the second is returned as is, even when it is empty too, and a
            // null second falls back to the first.
            if (firstFilter is null ||
                firstFilter.MasterGroup is null ||
                firstFilter.Terms.Count == 0)
            {
                return secondFilter ?? firstFilter;
            }

            if (secondFilter is null ||
                secondFilter.MasterGroup is null ||
                secondFilter.Terms.Count == 0)
            {
                return firstFilter;
            }

            // Filters over different master groups cannot be merged; the message names the first
            // filter's group and the error is attributed to secondFilter.
            if (!Equals(firstFilter.MasterGroup, secondFilter.MasterGroup))
            {
                throw new ArgumentException(string.Format(Messages.UnexpectedFilterMasterGroupError, firstFilter.MasterGroup), nameof(secondFilter));
            }

            Filter resultFilter = new Filter(firstFilter.MasterGroup);

            // Variables and search rules are taken from the first filter, then from the second, so
            // the result carries those of both.
            resultFilter.MergeVariables(firstFilter);
            resultFilter.MergeVariables(secondFilter);

            resultFilter.MergeSearchRules(firstFilter);
            resultFilter.MergeSearchRules(secondFilter);

            // If either filter starts with a root-only item, those items from both filters are
            // cloned first with And, and only the remaining items go through the Else-aware merge;
            // HasNoOnlyRootItems is the exact complement of HasOnlyRootItems, so each item passes
            // exactly one of the two predicates.
            if (HasOnlyRootItems(firstFilter) || HasOnlyRootItems(secondFilter))
            {
                CloneFilterTerms(firstFilter, resultFilter.Terms, HasOnlyRootItems);
                CloneFilterTerms(secondFilter, resultFilter.Terms, HasOnlyRootItems);
                MergeTerms(firstFilter, secondFilter, logicalOperator, resultFilter, HasNoOnlyRootItems);
            }
            else
            {
                MergeTerms(firstFilter, secondFilter, logicalOperator, resultFilter, _ => true);
            }

            return resultFilter;
        }

        private static void MergeTerms(Filter firstFilter, Filter secondFilter, LogicalOperator logicalOperator, Filter result, Func<TermGroupItem, bool> predicate)
        {
            // Only top-level terms are checked for Else; an Else inside a nested group does not
            // affect which branch is chosen.
            var firstFilterHasElseTerms = firstFilter.Terms.Any(x => x.LogicalOperator == LogicalOperator.Else);
            var secondFilterHasElseTerms = secondFilter.Terms.Any(x => x.LogicalOperator == LogicalOperator.Else);

            if (firstFilterHasElseTerms && secondFilterHasElseTerms)
            {
                // Скорее всего здесь будет неправильное объединение, так как мы просто добавляем каждый терм.
                firstFilter.Terms
                           .Where(x => predicate(x))
                           .ForEach(x => x.Clone(result.Terms).LogicalOperator = LogicalOperator.Else);

                secondFilter.Terms
                            .Where(x => predicate(x))
                            .ForEach(x => x.Clone(result.Terms).LogicalOperator = LogicalOperator.Else);

                return;
            }

            // Without any Else, the first filter's terms go in with And and the second's are
            // joined with the requested operator, giving (first) op (second).
            if (!firstFilterHasElseTerms && !secondFilterHasElseTerms)
            {
                CloneFilterTerms(firstFilter, result.Terms, predicate);
                CloneFilterTerms(secondFilter, result.Terms, predicate, logicalOperator);

                return;
            }

            // With Else on one side only, the other filter is distributed into every Else branch;
            // the arguments swap so that withElse is always the filter that has Else.
            if (firstFilterHasElseTerms)
            {
                MergeIntoEveryElseGroup(result.Terms, firstFilter, secondFilter, logicalOperator, predicate);
                return;
            }

            MergeIntoEveryElseGroup(result.Terms, secondFilter, firstFilter, logicalOperator, predicate);
        }

        /// <summary>
        /// Splits the Else filter's top-level terms into branches, opening a new Else group at the
        /// first term and at every term marked Else, and appends a copy of withoutElse, joined by
        /// logicalOperator, to each branch. Example: terms A, B, Else C with withoutElse X and
        /// operator And give Else(A, B, X) and Else(C, X).
        /// </summary>
        private static void MergeIntoEveryElseGroup(TermGroup target, Filter withElse, Filter withoutElse, LogicalOperator logicalOperator, Func<TermGroupItem, bool> predicate)
        {
            TermGroup elseGroup = null;
            foreach (var term in withElse.Terms.Where(x => predicate(x)))
            {
                if (elseGroup is null || term.LogicalOperator == LogicalOperator.Else)
                {
                    // The copy of withoutElse is added to the finished branch before the next one
                    // is opened, so each branch gets its own copy.
                    if (elseGroup != null)
                    {
                        CloneFilterTerms(withoutElse, elseGroup, predicate, logicalOperator);
                    }

                    elseGroup = target.AddGroup(LogicalOperator.Else);
                }

                term.Clone(elseGroup, predicate);
            }

            // The last branch is closed here, because the loop only closes a branch when a new one
            // begins; elseGroup stays null when no term passes the predicate, and then nothing is
            // added.
            if (elseGroup != null)
            {
                CloneFilterTerms(withoutElse, elseGroup, predicate, logicalOperator);
            }
        }

        private static void CloneFilterTerms(Filter sourceFilter, TermGroup targetGroup, Func<TermGroupItem, bool> predicate, LogicalOperator logicalOperator = LogicalOperator.And)
        {
            /// Если в фильтре <paramref name="sourceFilter"/> всего 1 терм, то чтобы экономить уровни вложения, сам терм (или группа) без обертывания группой
            /// переносится в результирующий фильтр.
            var clonedItem = sourceFilter.Terms.Count == 1 ?
                sourceFilter.Terms[0].Clone(targetGroup, predicate) :
                sourceFilter.Terms.Clone(targetGroup, predicate);

            // A null clone means nothing was produced, so there is nothing to set or remove.
            if (clonedItem is null)
            {
                return;
            }

            // The join operator is set after cloning and replaces whatever operator the cloned
            // item carried.
            clonedItem.LogicalOperator = logicalOperator;

            if (clonedItem is TermGroup group && group.Count == 0)
            {
                //Не нужно добавлять группу, которая стала пустой из-за фильтра по типу запроса
                clonedItem.Owner.Remove(clonedItem);
            }
        }

        /// <summary>
        /// Only the filter's first term is checked, and a filter with no terms is never root-only.
        /// </summary>
        private static bool HasOnlyRootItems(Filter filter)
        {
            return filter.Terms.Count > 0 && HasOnlyRootItems(filter.Terms[0]);
        }

        /// <summary>
        /// An item is root-only when it is a reference term whose second path item is a
        /// configuration or load-options group, or an And group holding exactly one item that is
        /// itself root-only, to any depth of such wrapping.
        /// </summary>
        private static bool HasOnlyRootItems(TermGroupItem item)
        {
            // Условие работает только для простых условий вида (X и (Y и Z)). A group without an
            // operator of its own carries the default And, which is not written to XML.
            return item switch
            {
                ReferenceObjectTerm t => t.Path?.Count > 1 && IsOnlyRootItem(t.Path[1].Type),
                TermGroup g => g.LogicalOperator == LogicalOperator.And && g.Count == 1 && HasOnlyRootItems(g[0]),
                _ => false
            };
        }

        /// <summary>
        /// Written out case by case as the exact negation of HasOnlyRootItems, so a null path, a
        /// short path or an unknown item type counts as not root-only.
        /// </summary>
        private static bool HasNoOnlyRootItems(TermGroupItem item)
        {
            // Условие работает только для простых условий вида (X и (Y и Z))
            return item switch
            {
                ReferenceObjectTerm t => !(t.Path?.Count > 1 && IsOnlyRootItem(t.Path[1].Type)),
                TermGroup g => g.LogicalOperator != LogicalOperator.And || g.Count != 1 || HasNoOnlyRootItems(g[0]),
                _ => true
            };
        }

        private static bool IsOnlyRootItem(PathItemType type)
        {
            return type == PathItemType.ConfigurationGroup || type == PathItemType.LoadOptionsGroup;
        }
    }
}

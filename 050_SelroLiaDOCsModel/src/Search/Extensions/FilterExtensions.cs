/*
 * Extension methods that rewrite, compare, evaluate and print search filters. Most structural
 * operations share one pipeline. FilterToTree turns nested term groups into a tree of
 * FilterTreeNode objects with explicit And/Or/Else operators. Transform applies parent–child
 * rewrite rules until none fires, and TreeToFilter builds a fresh Filter from the result. Matching
 * methods use the same tree, storing bool results in each node's Tag and folding them upward with
 * MatchLogic, while formula-related methods clone through CloneWithFormulaOptimization so terms
 * with the same formula text share one FormulaMacro instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Rules;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Search.Extensions
{
    /// <summary> Класс, содержащий расширения для фильтра. </summary>
    public static class FilterExtensions
    {
        /// <summary> Сменить базовый путь у фильтра. </summary>
        /// <param name="filter"> Расширяемый фильтр. </param>
        /// <param name="basePath"> Базовый путь. </param>
        /// <returns> Фильтр с установленным базовым путем; <see langword="null"/>, если базовый путь сменить невозможно. </returns>
        public static Filter ChangeBasePath(this Filter filter, ReferencePath basePath)
        {
            // The output group of basePath must equal the filter's master group, because each term
            // path is appended after basePath below; any other case, like a missing argument,
            // yields null.
            if (filter == null || basePath == null || basePath.GetOutputGroup() != filter.MasterGroup)
            {
                return null;
            }

            // The paths below are reassigned on the clone's terms, not on the terms of the filter
            // passed in.
            filter = filter.Clone();

            // Gathers every ReferenceObjectTerm from all term groups reached through FlattenMany;
            // ToArray fixes the list before the loop starts changing term paths.
            foreach (var term in filter.Terms
                                       .FlattenMany(x => x.OfType<TermGroup>())
                                       .SelectMany(x => x)
                                       .OfType<ReferenceObjectTerm>()
                                       .ToArray())
            {
                var path = basePath.ConcatPath(term.Path);

                // One path that cannot be joined makes the whole rebase fail; no partially rebased
                // filter is returned.
                if (path == null)
                {
                    return null;
                }

                term.Path = path;
            }

            // The new filter belongs to the master group at the start of basePath, and the edited
            // terms are cloned against it and added under its root group.
            var result = new Filter(basePath.MasterGroup);
            result.Terms.Add(filter.Terms.Clone(result));
            return result;
        }

        /// <summary> Метод, убирающий из пути все повторяющиеся иерархии. </summary>
        /// <param name="filter"> Расширяемый фильтр. </param>
        /// <returns> Фильтр с объединенными иерархиями. </returns>
        public static Filter MergeRepetitiveHierarchy(this Filter filter)
        {
            if (filter == null)
            {
                return null;
            }

            // As in ChangeBasePath, paths are reassigned on the clone's terms.
            filter = filter.Clone();

            foreach (var term in filter.Terms
                                       .FlattenMany(x => x.OfType<TermGroup>())
                                       .SelectMany(x => x)
                                       .OfType<ReferenceObjectTerm>()
                                       .ToArray())
            {
                // Each reference term's path is replaced by the result of
                // ReferencePath.MergeRepetitiveHierarchy; other kinds of terms are left untouched.
                term.Path = term.Path.MergeRepetitiveHierarchy();
            }

            // Unlike ChangeBasePath, the master group stays the same; the edited terms are cloned
            // under a new filter's root group.
            var result = new Filter(filter.MasterGroup);
            result.Terms.Add(filter.Terms.Clone(result));
            return result;
        }

        /// <summary> Заменить все формулы в термах на формулы с анализатором. </summary>
        /// <param name="filter"> Редактируемый фильтр. </param>
        /// <returns> Копия фильтра с формулами с анализатором. </returns>
        public static Filter AddAnalyzerToFormulaTerms(this Filter filter)
        {
            // Cloning through CloneWithFormulaOptimization also covers a null filter, which comes
            // back as null.
            filter = filter.CloneWithFormulaOptimization();
            if (filter == null)
            {
                return null;
            }

            // Walks every term in the clone whose value is a FormulaMacro, nested groups included;
            // ToArray is taken before the values are replaced.
            foreach (var term in filter.Terms
                                       .FlattenMany(x => x.AsGroup)
                                       .SelectMany(x => x)
                                       .OfType<Term>()
                                       .Where(x => x.Value is FormulaMacro)
                                       .ToArray())
            {
                // Each matching term receives its own new FormulaMacro with the same formula text
                // and a freshly created FormulaAnalyzer, so after this loop those terms no longer
                // share macro instances.
                var newValue = new FormulaMacro(((FormulaMacro)term.Value).Formula, FormulaAnalyzer.Create());
                term.Value = newValue;
            }

            return filter;
        }

        /// <summary>
        /// Метод, объединяющий фильтр с правилами поиска. Сохраняет принцип ассоциации для первого фильтра и замещения для второго.
        /// </summary>
        /// <param name="first"> Первый фильтр. </param>
        /// <param name="second"> Второй фильтр. </param>
        /// <returns> Объединенный фильтр; <see langword="null"/>, если оба фильтра null. </returns>
        public static Filter MergeWithSearchRules(this Filter first, Filter second)
        {
            // Filter.Merge joins both filters with And; when an input is null or the merge hands
            // back one of the inputs unchanged, that value is returned as is and no search rules
            // are copied.
            var result = Filter.Merge(first, second, LogicalOperator.And);

            if (first == null ||
                second == null ||
                result == first ||
                result == second)
            {
                return result;
            }

            var firstSearchRules = first.GetAllSearchRules(first.Terms);
            var secondSearchRules = second.GetAllSearchRules(second.Terms);
            if (firstSearchRules.Count == 0 && secondSearchRules.Count == 0)
            {
                return result;
            }

            // Only one set of rules is copied: the first filter's when it has any, otherwise the
            // second's. For example, if the first groups by A and the second orders by B, the
            // result gets only the grouping by A.
            var targetSeachRules = firstSearchRules.Count > 0 ? firstSearchRules : secondSearchRules;
            foreach (var searchRule in targetSeachRules)
            {
                switch (searchRule)
                {
                    // Each rule is copied as a new instance with the same settings and attached to
                    // the merged root group, so the result holds no rule objects of the inputs.
                    case GroupingSearchRule grouping:
                        result.AddSearchRule(
                            result.Terms,
                            new GroupingSearchRule
                            {
                                Value = grouping.Value,
                            });
                        break;
                    case OrderingSearchRule ordering:
                        result.AddSearchRule(
                            result.Terms,
                            new OrderingSearchRule
                            {
                                Value = ordering.Value,
                                Descending = ordering.Descending,
                            });
                        break;
                    case QuantitySearchRule quantity:
                        result.AddSearchRule(
                            result.Terms,
                            new QuantitySearchRule
                            {
                                Value = quantity.Value,
                            });
                        break;
                    default:
                        // A rule of any type other than these three stops the merge with
                        // ArgumentOutOfRangeException.
                        throw new ArgumentOutOfRangeException(nameof(searchRule));
                }
            }

            return result;
        }

        /// <summary> Запустить формулы и установить в фильтре. </summary>
        /// <param name="filter"> Фильтр. </param>
        /// <param name="context"> Контекст макроса. </param>
        /// <param name="token">Маркер отмены операции.</param>
        public static async ValueTask<Filter> RunAndSetSpecialValues(this Filter filter, MacroContext context, CancellationToken token)
        {
            if (filter == null)
            {
                return null;
            }

            // Picks one FormulaMacro per distinct formula text from the input, preferring an
            // instance that is already compiled, so each text is calculated at most once below.
            var formulas = filter.Terms
                                 .FlattenMany(x => x.AsGroup)
                                 .SelectMany(x => x)
                                 .OfType<Term>()
                                 .Select(x => x.Value)
                                 .OfType<FormulaMacro>()
                                 .GroupBy(x => x.Formula)
                                 .Select(x => x.FirstOrDefault(y => y.IsCompiled) ?? x.First())
                                 .ToDictionary(x => x.Formula);
            // Calculated results keyed by formula text.
            var formulaValues = new Dictionary<string, object>();

            // Values are set on the optimized clone; the filter passed in keeps formulas and
            // variables as its term values.
            var res = filter.CloneWithFormulaOptimization();

            var filterTerms = res.Terms
                                 .FlattenMany(x => x.AsGroup)
                                 .SelectMany(x => x)
                                 .OfType<Term>()
                                 .ToArray();

            foreach (var term in filterTerms)
            {
                // Terms whose value is neither a formula nor a variable keep their value.
                switch (term.Value)
                {
                    case FormulaMacro f:
                        // Worked case: three terms carry text X; the first runs CalculateAsync and
                        // caches the result, the other two take it from formulaValues.
                        if (formulaValues.TryGetValue(f.Formula, out var value))
                        {
                            term.Value = value;
                        }
                        else if (formulas.TryGetValue(f.Formula, out f))
                        {
                            // The pattern variable f is overwritten by the representative from
                            // formulas. A missing context is created once for the clone's master
                            // group and reused for later formulas.
                            context ??= new MacroContext(res.MasterGroup);

                            // The previous Filter of the context is saved so the formula runs
                            // against the clone being filled and the caller's setting is restored
                            // afterwards, even if the calculation throws or is cancelled.
                            var filterOld = context.Filter;

                            try
                            {
                                context.Filter = res;

                                // The result goes into the cache and the term in one step; the
                                // await does not resume on the captured context.
                                formulaValues[f.Formula] = term.Value = await f.CalculateAsync(context, token).ConfigureAwait(false);
                            }
                            finally
                            {
                                context.Filter = filterOld;
                            }
                        }

                        break;
                    case Variable variable:
                        // Variables are resolved to their current Value at this moment.
                        term.Value = variable.Value;
                        break;
                }
            }

            return res;
        }

        /// <summary>
        /// Клонировать фильтр с заменой формул чтобы избежать дублирования компиляции формул с одинаковым текстом.
        /// </summary>
        /// <param name="filter"> Фильтр. </param>
        /// <returns> Копия фильтра. </returns>
        public static Filter CloneWithFormulaOptimization(this Filter filter)
        {
            if (filter == null)
            {
                return null;
            }

            // Terms of the input with a FormulaMacro value at any depth; their values are swapped
            // twice below.
            var formulaTerms = filter.Terms
                                     .FlattenMany(x => x.AsGroup)
                                     .SelectMany(x => x)
                                     .OfType<Term>()
                                     .Where(x => x.Value is FormulaMacro)
                                     .ToArray();
            // One representative macro per formula text, a compiled one when available.
            var formulas = formulaTerms.Select(x => x.Value)
                                       .OfType<FormulaMacro>()
                                       .GroupBy(x => x.Formula)
                                       .Select(x => x.FirstOrDefault(y => y.IsCompiled) ?? x.First())
                                       .ToDictionary(x => x.Formula);

            // Before cloning, each formula value in the input is replaced by a FormulaHandler that
            // carries only the text, so Clone works on these placeholders instead of the macros.
            formulaTerms.ForEach(x => x.Value = new FormulaHandler
            {
                Formula = ((FormulaMacro)x.Value).Formula,
            });

            var result = filter.Clone();

            // The input's terms get a macro back, but the representative for their text, so input
            // terms with equal text now share one instance.
            formulaTerms.ForEach(x => x.Value = formulas[((FormulaHandler)x.Value).Formula]);

            // In the clone every placeholder is replaced by that same representative, so input and
            // copy hold a single FormulaMacro object per text; text X used in three terms ends
            // with one macro instead of three.
            result.Terms.FlattenMany(x => x.AsGroup)
                  .SelectMany(x => x)
                  .OfType<Term>()
                  .Where(x => x.Value is FormulaHandler)
                  .ForEach(x => x.Value = formulas[((FormulaHandler)x.Value).Formula]);
            return result;
        }

        /// <summary> Оптимизировать структуру фильтра. </summary>
        /// <param name="filter"> Входной фильтр. </param>
        /// <returns> Оптимизированный фильтр. </returns>
        public static Filter OptimizeFilterStructure(this Filter filter)
        {
            if (filter == null)
            {
                return null;
            }

            // The tree is already normalized by BasicOptimization inside FilterToTree.
            var tree = FilterTransformationHelper.FilterToTree(filter);

            // First rule: under an Or node, leaf terms testing Equal against a value that is not a
            // path are grouped by path, and each group of two or more becomes one IsOneOf term
            // with the distinct values; e.g. Path = 1 OR Path = 2 OR Path = 1 becomes Path IsOneOf
            // [1, 2].
            FilterTransformationHelper.Transform(tree, FilterTransformationHelper.MergeChildren<ReferencePath>(
                                                           (p, c) => p.Operator == LogicalOperator.Or && c.Item is ReferenceObjectTerm term
                                                                     && term.Operator == ComparisonOperator.Equal
                                                                     && term.Value is not ReferencePath,
                                                           c => ((ReferenceObjectTerm)c.Item).Path,
                                                           (children, path) =>
                                                           {
                                                               // Distinct relies on each value's Equals and hash
                                                               // code.
                                                               var values = children.Select(x => x.Item.AsReferenceObjectTerm.Value).Distinct().ToArray();
                                                               return new FilterTreeNode(new ReferenceObjectTerm
                                                               {
                                                                   Path = path,
                                                                   Operator = ComparisonOperator.IsOneOf,
                                                                   Value = values,
                                                               });
                                                           }),
                                                       FilterTransformationHelper.MergeChildren<(ReferencePath, object)>(
                                                           (p, c) => p.Operator == LogicalOperator.Or && c.Item is ReferenceObjectTerm term
                                                                     && term.Operator == ComparisonOperator.Equal
                                                                     && term.Value is ReferencePath,
                                                           c => (((ReferenceObjectTerm)c.Item).Path, ((ReferenceObjectTerm)c.Item).Value),
                                                           (children, _) => children.First()));
            // The second rule collapses Equal terms that compare a path with another path: they
            // are grouped by the (path, value) pair and each duplicate group is reduced to its
            // first node. The rebuilt filter keeps the input's master group.
            return FilterTransformationHelper.TreeToFilter(tree, filter.MasterGroup);
        }

        /// <summary>
        /// Удалить из фильтра все термы с ошибками.
        /// </summary>
        /// <param name="filter"> Фильтр с ошибками. </param>
        /// <returns> Фильтр без ошибок. </returns>
        public static Filter RemoveOnlyErrorTerms(this Filter filter)
        {
            if (filter == null)
            {
                return null;
            }

            // A valid filter is returned as the same instance, not a copy.
            if (filter.IsValid())
            {
                return filter;
            }

            var tree = FilterTransformationHelper.FilterToTree(filter);
            // Only leaf nodes whose item is a term flagged IsError are removed; the groups around
            // them stay and are tidied by BasicOptimization during the rebuild, e.g. an And left
            // with one term is lifted into its parent.
            FilterTransformationHelper.Transform(tree, FilterTransformationHelper.DeleteNode(x => x.Operator == null && x.Item is { IsTerm: true, IsError: true }, false));
            return FilterTransformationHelper.TreeToFilter(tree, filter.MasterGroup);
        }

        /// <summary>
        /// Сопоставить объект по фильтру с удалением терма из фильтра при достижении результата.
        /// </summary>
        /// <param name="filter"> Фильтр. </param>
        /// <param name="termForRemove"> Терм для удаления. </param>
        /// <param name="isMatch"> Значение для замены терма на условие. </param>
        /// <returns> Логический результат соответствия объекта фильтру и, возможно, измененный фильтр. </returns>
        public static (bool? IsMatch, Filter UpdatedFilter) PartialMatchFilter(this Filter filter, ReferenceObjectTerm termForRemove, bool isMatch)
        {
            // The first rule tags the leaf holding termForRemove, compared with ==, with isMatch;
            // nodes already tagged, operator nodes and items that are not reference terms are
            // skipped. MatchLogic then folds known results upward.
            var tree = FilterTransformationHelper.FilterToTree(filter);

            FilterTransformationHelper.Transform(tree,
                                                 (parent, child) =>
                                                 {
                                                     if (child.Tag is bool)
                                                     {
                                                         return false;
                                                     }
                                                     else if (child.Operator != null)
                                                     {
                                                         return false;
                                                     }
                                                     else if (child.Item?.AsReferenceObjectTerm is not { } term)
                                                     {
                                                         return false;
                                                     }
                                                     else if (term == termForRemove)
                                                     {
                                                         child.Tag = isMatch;
                                                         return true;
                                                     }
                                                     else
                                                     {
                                                         return false;
                                                     }
                                                 },
                                                 FilterTransformationHelper.MatchLogic);
            // A bool on the root means this term alone decides the filter: A AND B with A false
            // gives (false, null), and A OR B with A true gives (true, null).
            var filterMatch = tree.Tag as bool?;
            if (filterMatch != null)
            {
                return (filterMatch, null);
            }

            // Otherwise every tagged node is dropped together with its subtree, since its outcome
            // is known but not decisive; e.g. A OR B with A false leaves a filter containing only
            // B.
            FilterTransformationHelper.Transform(tree, FilterTransformationHelper.DeleteNode(x => x.Tag is bool, true));
            FilterTransformationHelper.BasicOptimization(tree);
            var filterUpdated = FilterTransformationHelper.TreeToFilter(tree, filter.MasterGroup);
            return (null, filterUpdated);
        }

        /// <summary>
        /// Сопоставить объект по фильтру с возможностью кастомного метода его получения.
        /// </summary>
        /// <param name="filter"> Фильтр. </param>
        /// <param name="value"> Объект для сравнения. </param>
        /// <param name="getter"> Метод получения значения из <paramref name="value"/> по пути. </param>
        /// <returns> Логический результат соответствия объекта фильтру; <see langword="null"/>, если сопоставить объект по фильтру невозможно. </returns>
        public static bool? MatchWithCustomPathGetter(this Filter filter, DesktopObject value, Func<ReferencePath, DesktopObject, object> getter)
        {
            // Null means the filter contains something the evaluation below cannot handle; the
            // conditions are in CanMatchWithCustomPathGetter.
            if (!filter.CanMatchWithCustomPathGetter())
            {
                return null;
            }

            var tree = FilterTransformationHelper.FilterToTree(filter);

            // Each untagged leaf reference term is evaluated against the value getter returns for
            // its path, and the bool goes into its Tag; returning true restarts Transform, and the
            // tag check keeps a node from being evaluated twice.
            FilterTransformationHelper.Transform(tree,
                                                 (parent, child) =>
                                                 {
                                                     if (child.Tag is bool)
                                                     {
                                                         return false;
                                                     }
                                                     if (child.Operator != null)
                                                     {
                                                         return false;
                                                     }
                                                     if (child.Item?.AsReferenceObjectTerm is not { } term)
                                                     {
                                                         return false;
                                                     }

                                                     var val = getter(term.Path, value);
                                                     if (term.Operator == ComparisonOperator.Equal)
                                                     {
                                                         // Equal uses object.Equals, so boxed values of
                                                         // different numeric types, such as 1 and 1L, are
                                                         // unequal.
                                                         child.Tag = Equals(val, term.Value);
                                                     }
                                                     else if (term.Operator == ComparisonOperator.IsOneOf)
                                                     {
                                                         // IsOneOf is true when the term value is enumerable
                                                         // and any element equals the obtained value; a term
                                                         // value that is not enumerable gives false.
                                                         child.Tag = term.Value is IEnumerable array && array.OfType<object>().Any(x => Equals(x, val));
                                                     }
                                                     else if (val is IComparable comparable)
                                                     {
                                                         // Ordering operators compare the obtained value to
                                                         // the term value; e.g. 15 GreaterThan 10 gives
                                                         // CompareTo > 0, so the tag is true.
                                                         if (term.Operator == ComparisonOperator.GreaterThan)
                                                         {
                                                             child.Tag = comparable.CompareTo(term.Value) > 0;
                                                         }
                                                         else if (term.Operator == ComparisonOperator.LessThan)
                                                         {
                                                             child.Tag = comparable.CompareTo(term.Value) < 0;
                                                         }
                                                         else if (term.Operator == ComparisonOperator.GreaterThanOrEqual)
                                                         {
                                                             child.Tag = comparable.CompareTo(term.Value) >= 0;
                                                         }
                                                         else if (term.Operator == ComparisonOperator.LessThanOrEqual)
                                                         {
                                                             child.Tag = comparable.CompareTo(term.Value) <= 0;
                                                         }
                                                         else
                                                         {
                                                             child.Tag = false;
                                                         }
                                                     }
                                                     else
                                                     {
                                                         // A value that is not IComparable fails every
                                                         // ordering test, as does an operator not listed
                                                         // above.
                                                         child.Tag = false;
                                                     }

                                                     return true;
                                                 },
                                                 FilterTransformationHelper.MatchLogic);
            // The root's tag is the overall result; it stays null when the root never received
            // one, for example when it has no children to evaluate.
            return tree.Tag as bool?;
        }

        /// <summary>
        /// Можно ли сопоставить объект по фильтру с кастомным методом его получения.
        /// </summary>
        /// <param name="filter"> Фильтр. </param>
        /// <returns> Можно ли сопоставить объект по фильтру с кастомным методом его получения. </returns>
        public static bool CanMatchWithCustomPathGetter(this Filter filter)
        {
            if (!filter.IsValid())
            {
                return false;
            }

            // All items of the root group and, through AsGroup, of every nested group.
            var items = filter.Terms.OfType<TermGroupItem>()
                              .FlattenMany(x => x.AsGroup ?? Enumerable.Empty<TermGroupItem>())
                              .ToArray();

            // Any item that is neither a group nor a reference term rules out matching.
            if (items.Any(x => !x.IsGroup && !x.IsReferenceObjectTerm))
            {
                return false;
            }

            // Every reference term needs an operator that MatchWithCustomPathGetter evaluates and
            // a non-empty path to pass to the getter.
            return items.Select(x => x.AsReferenceObjectTerm)
                        .SkipNulls()
                        .All(x => IsComparisonOperatorCanBeOptimized(x.Operator) && !x.Path.IsEmptyPath());
        }

        /// <summary>
        /// Удалить общие части у фильтров.
        /// </summary>
        /// <typeparam name="TKey"> Тип ключа входных данных. </typeparam>
        /// <param name="sourceMap"> Входные данные. </param>
        /// <returns> Очищенные входные данные. </returns>
        public static Dictionary<TKey, Filter> RemoveSharedParts<TKey>(Dictionary<TKey, Filter> sourceMap)
        {
            // With fewer than two filters nothing can be shared, and the same dictionary instance
            // is returned.
            if (sourceMap.Count < 2)
            {
                return sourceMap;
            }

            // Filters of different master groups are not compared at all; the input is returned
            // unchanged.
            var masterGroups = sourceMap.Values.Select(x => x.MasterGroup).Distinct().ToArray();

            if (masterGroups.Length != 1)
            {
                return sourceMap;
            }

            // Each filter is optimized before its tree is built, so comparisons run on the
            // optimized form.
            var map = sourceMap.ToDictionary(x => x.Key, x => FilterTransformationHelper.FilterToTree(OptimizeFilterStructure(x.Value)));
            // Each queue entry maps every key to its node matching one node of the first tree,
            // starting with the roots; a tree without a matching node contributes null.
            var queue = new Queue<Dictionary<TKey, FilterExtensions.FilterTreeNode>>();
            queue.Enqueue(map);
            while (queue.Count > 0)
            {
                var replaceMap = queue.Dequeue();
                if (replaceMap.Count == 0)
                {
                    continue;
                }

                // If some tree lacks the node, or the nodes differ, this part is not shared and
                // its subtree is not explored.
                if (replaceMap.Values.Any(x => x == null))
                {
                    continue;
                }

                var firstNode = replaceMap.Values.First();
                if (replaceMap.Values.Any(x => !Equals<TKey>(x, firstNode)))
                {
                    continue;
                }

                // All corresponding nodes are marked shared, then each child of the first tree's
                // node is paired with the first equal child in every tree. Example: A AND B and A
                // AND C share the And roots and A, B finds no partner, so each filter keeps only
                // its own term.
                replaceMap.Values.ForEach(x => x.Tag = true);
                for (var i = 0; i < firstNode.Children.Count; i++)
                {
                    var firstNodeChild = firstNode.Children[i];
                    var newReplaceMap = replaceMap.ToDictionary(x => x.Key, x => x.Value.Children.FirstOrDefault(y => Equals<TKey>(y, firstNodeChild)));
                    queue.Enqueue(newReplaceMap);
                }
            }

            // Only tagged leaves are deleted; tagged operator nodes stay and, once emptied or left
            // with one child, are removed by BasicOptimization inside TreeToFilter. Filters that
            // are fully identical therefore come back without terms.
            foreach (var node in map.Values)
            {
                FilterTransformationHelper.Transform(node, FilterTransformationHelper.DeleteNode(
                                   x => x.Tag is true
                                        && x.Operator == null, false));
            }

            // Rebuilt filters use the single master group found above.
            return map.ToDictionary(x => x.Key,
                                    x => FilterTransformationHelper.TreeToFilter(x.Value, masterGroups[0]));
        }

        /// <summary> Проверить фильтры на эквивалентность содержания. </summary>
        /// <param name="first"> Первый фильтр. </param>
        /// <param name="second"> Второй фильтр. </param>
        /// <returns> <see langword="true"/>, если фильтры эквиваленты по содержанию. Иначе <see langword="false"/>. </returns>
        public static bool IsEqualsByContent(this Filter first, Filter second)
        {
            // Filters on different master groups are never equal by content.
            if (first.MasterGroup != second.MasterGroup)
            {
                return false;
            }

            // Breadth-first walk over pairs of items at matching positions; a mismatch at any
            // depth ends the comparison with false.
            var queue = new Queue<(TermGroupItem First, TermGroupItem Second)>();

            queue.Enqueue((first.Terms, second.Terms));

            while (queue.Count > 0)
            {
                var (firstItem, secondItem) = queue.Dequeue();

                if (!IsEquals(firstItem, secondItem))
                {
                    return false;
                }

                if (firstItem is TermGroup firstGroup &&
                    secondItem is TermGroup secondGroup)
                {
                    // Children are paired by position, so order matters: A AND B does not equal B
                    // AND A here. IsEquals has already required equal counts, so Zip drops
                    // nothing.
                    firstGroup.Zip(secondGroup, (f, s) => (f, s)).ForEach(x => queue.Enqueue(x));
                }
            }

            return true;
        }

        /// <summary>
        /// Compares one pair shallowly: groups match on operator, item type and count only, their
        /// children being compared through the caller's queue, while reference terms compare
        /// operator, path and value. Any other term type is reported unequal even when identical.
        /// </summary>
        private static bool IsEquals(TermGroupItem first, TermGroupItem second)
        {
            // Values match by plain Equals, then formulas by their text, then collections element
            // by element in order; e.g. two separate arrays [1, 2] fail Equals but pass the
            // collection check.
            static bool IsEqualValue(object fv, object sv)
            {
                if (Equals(fv, sv))
                {
                    return true;
                }
                else if (fv is FormulaMacro fFormula &&
                         sv is FormulaMacro sFormula)
                {
                    return fFormula.Formula == sFormula.Formula;
                }
                else if (fv is ICollection fvCollection &&
                         sv is ICollection svCollection)
                {
                    if (fvCollection.Count != svCollection.Count)
                    {
                        return false;
                    }

                    // Elements are compared recursively, so nested collections and formulas inside
                    // collections follow the same rules.
                    return fvCollection.OfType<object>().Zip(svCollection.OfType<object>(), IsEqualValue).All(x => x);
                }
                else
                {
                    return false;
                }
            }

            // Two nulls are equal; exactly one null is not.
            if (first == null && second == null)
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // Items of different runtime types never match, such as a group against a term.
            if (first.GetType() != second.GetType())
            {
                return false;
            }

            if (first.LogicalOperator != second.LogicalOperator ||
                first.ItemType != second.ItemType)
            {
                return false;
            }

            if (first is TermGroup firstGroup &&
                second is TermGroup secondGroup)
            {
                return firstGroup.Count == secondGroup.Count;
            }

            if (first is ReferenceObjectTerm firstTerm &&
                second is ReferenceObjectTerm secondTerm)
            {
                return firstTerm.Operator == secondTerm.Operator
                       && Equals(firstTerm.Path, secondTerm.Path)
                       && IsEqualValue(firstTerm.Value, secondTerm.Value);
            }

            return false;
        }

        /// <summary> Проверить, является ли фильтр нулевым или пустым. </summary>
        /// <param name="filter"> Проверяемый фильтр. </param>
        /// <returns> <see langword="true"/>, если фильтр нулевой или пустой. Иначе <see langword="false"/>. </returns>
        /// <remarks>
        /// Не следует использовать вместо <see langword="null"/> проверки!!!
        /// Данный метод нужен, чтобы проверять <see cref="Filter"/>, который возвращается делегатом в <see cref="ObjectPropertyDefinition.GetFilterFunc"/> и
        /// возможно будет использован в <see cref="Data.ReferenceObject.LoadUsingRelations(ObjectPropertyDefinition,Search.ReferenceObjectSearchParameters,RelationDirection)"/>
        /// как фильтр для прогрузки списка связанных объектов.
        /// </remarks>
        public static bool IsNullOrEmpty(this Filter filter) => filter == null || filter.Terms.Count == 0;

        /// <summary> Визуализировать фильтр ({<see cref="Filter.Terms"/>). </summary>
        /// <param name="filter"> Визуализируемый фильтр. </param>
        /// <returns> Сформированная строка. </returns>
        public static string VisualizeFilterRaw(this Filter filter)
        {
            // Prints the term groups as stored, without normalizing: a group shows its
            // LogicalOperator, a term shows its LogicalOperator and its text joined by a colon.
            return TreeToTextConversionHelper<TermGroupItem>.TreeToText(
                filter.Terms,
                x => x is TermGroup group ? group : Enumerable.Empty<TermGroupItem>(),
                x => x is TermGroup ? x.LogicalOperator.ToString() : $"{x.LogicalOperator}:{x}",
                true);
        }

        /// <summary> Визуализировать фильтр. </summary>
        /// <param name="filter"> Визуализируемый фильтр. </param>
        /// <returns> Сформированная строка. </returns>
        public static string VisualizeFilter(this Filter filter)
        {
            // Prints the normalized tree instead, so mixed And/Or groups appear as Or over And
            // nodes; a leaf without an item prints as <Null>.
            var tree = FilterTransformationHelper.FilterToTree(filter);
            return TreeToTextConversionHelper<FilterTreeNode>.TreeToText(
                tree,
                x => x.Children,
                x => x.Operator != null ? x.Operator.ToString() :
                     x.Item != null ? x.Item.ToString() :
                     "<Null>",
                true);
        }

        /// <summary> Установить значения таблицы данных фильтра. </summary>
        /// <param name="filter"> Фильтр. </param>
        /// <param name="parameterInfos"> Список параметров. </param>
        /// <param name="values"> Значения. </param>
        public static void SetDataTableValues(this Filter filter, IReadOnlyCollection<ParameterInfo> parameterInfos, IReadOnlyCollection<object[]> values)
        {
            if (parameterInfos is null)
            {
                throw new ArgumentNullException(nameof(parameterInfos));
            }

            if (values is null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // Every row must hold exactly one value per parameter; with two parameters, a row of
            // three values is rejected.
            var parameterCount = parameterInfos.Count;
            if (values.Any(valueList => valueList.Length != parameterCount))
            {
                throw new ArgumentException(Messages.ValidateFilterDataTableValuesError);
            }

            // A new table replaces any earlier ValuesTable of the filter.
            var table = filter.ValuesTable = new DynamicDataTable("Filter");

            // Columns are filled one parameter at a time; rowCount is recounted per column, so
            // after the loop it equals the number of rows, or zero when there are no parameters.
            var parameterIndex = 0;
            var rowCount = 0;
            foreach (var parameter in parameterInfos)
            {
                var type = parameter.Type.LanguageType;
                // Column names are 1-based: the first parameter gets col1.
                var parameterColumnName = $"col{parameterIndex + 1}";
                rowCount = 0;
                var column = table.AddColumn(parameterColumnName, type, parameter.Nullable);
                // Each parameter adds a term comparing it Equal to its column, appended to the
                // root group next to any existing terms.
                filter.Terms.AddTerm(parameter, ComparisonOperator.Equal, column);
                foreach (var valueList in values)
                {
                    var valueObject = valueList[parameterIndex];
                    // A null value, or one TypeHelper cannot convert to the column type, is stored
                    // as the type's default value from ObjectHelper.
                    if (valueObject is null || !TypeHelper.TryConvert(valueObject, type, out var convertedObject))
                    {
                        valueObject = ObjectHelper.GetDefaultValue(type);
                    }
                    else
                    {
                        valueObject = convertedObject;
                    }

                    var rowIndex = rowCount++;
                    column.SetWrappedValue(rowIndex, valueObject);
                }

                parameterIndex++;
            }

            // With 2 parameters and 3 rows the table ends with columns col1 and col2 and RowCount
            // 3.
            table.RowCount = rowCount;
        }

        /// <summary>
        /// Collects terms of type T from the root group and all nested groups; a group's own terms
        /// come first, then those of its subgroups, so root [A, G1[B], C] yields A, C, B.
        /// </summary>
        public static List<T> GetTerms<T>(this Filter filter) where T : Term
        {
            var result = new List<T>();
            FillTerms(result, filter.Terms);
            return result;
        }

        private static void FillTerms<T>(List<T> collection, TermGroup group) where T : Term
        {
            foreach (var term in group.OfType<T>())
            {
                collection.Add(term);
            }

            foreach (var subGroup in group.OfType<TermGroup>())
            {
                FillTerms(collection, subGroup);
            }
        }

        /// <summary>
        /// Placeholder that carries only the formula text through Filter.Clone in
        /// CloneWithFormulaOptimization.
        /// </summary>
        private class FormulaHandler
        {
            public string Formula { get; set; }
        }

        /// <summary>
        /// Working node used by every tree transformation: nodes with an Operator combine their
        /// Children, nodes without one are leaves. Item is the source group item, or null for And
        /// nodes created in GenerateTree.
        /// </summary>
        private class FilterTreeNode
        {
            public readonly TermGroupItem Item;

            public readonly List<FilterTreeNode> Children = new List<FilterTreeNode>();

            /// <summary>
            /// Set when a group becomes a combining node; BasicOptimization clears it for childless
            /// group nodes.
            /// </summary>
            public LogicalOperator? Operator;

            /// <summary>
            /// Scratch slot: a bool match result in PartialMatchFilter and
            /// MatchWithCustomPathGetter, or true for a shared node in RemoveSharedParts.
            /// </summary>
            public object Tag;

            public FilterTreeNode(TermGroupItem item)
            {
                this.Item = item;
            }

            /// <summary>
            /// Shows the operator of a combining node, otherwise the item text, or empty when there
            /// is no item.
            /// </summary>
            public override string ToString()
            {
                if (this.Operator != null)
                {
                    return this.Operator.Value.ToString();
                }

                return this.Item?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Converts between Filter and FilterTreeNode trees and holds the rewrite rules used by
        /// Transform. Each rule takes (parent, child) and returns true only when it changed the
        /// tree.
        /// </summary>
        private static class FilterTransformationHelper
        {
            /// <summary>
            /// Folds children's bool tags into the parent. While some children are unknown it
            /// decides only when a known child settles the result: false under And, true under Or;
            /// Else acts like Or. And over [true, false, unknown] becomes false, Or over [false,
            /// unknown] stays open.
            /// </summary>
            public static bool MatchLogic(FilterTreeNode parent, FilterTreeNode _)
            {
                // Leaves and parents already decided are left alone, which lets Transform stop.
                if (parent.Operator is not { } op)
                {
                    return false;
                }

                if (parent.Tag is bool)
                {
                    return false;
                }

                var values = parent.Children.Select(x => x.Tag).OfType<bool>();

                if (parent.Children.Any(x => x.Tag is not bool))
                {
                    switch (op)
                    {
                        case LogicalOperator.And:
                            if (values.Any(x => !x))
                            {
                                parent.Tag = false;
                                return true;
                            }

                            break;
                        case LogicalOperator.Or:
                        case LogicalOperator.Else:
                            if (values.Any(x => x))
                            {
                                parent.Tag = true;
                                return true;
                            }

                            break;
                    }

                    return false;
                }

                // All children known: And needs all true, Or and Else need any true; any other
                // operator throws.
                switch (op)
                {
                    case LogicalOperator.And:
                        parent.Tag = values.All(x => x);
                        return true;
                    case LogicalOperator.Or:
                    case LogicalOperator.Else:
                        parent.Tag = values.Any(x => x);
                        return true;
                }

                throw new ArgumentOutOfRangeException();
            }

            /// <summary>
            /// The tree is normalized in place first, then walked breadth-first; each combining
            /// node becomes a TermGroup and each leaf a cloned term, both taking the operator of
            /// the node above them as LogicalOperator, with Or for the root.
            /// </summary>
            public static Filter TreeToFilter(FilterTreeNode root, ParameterGroup input)
            {
                BasicOptimization(root);

                var filter = new Filter(input);

                var queue = new Queue<(FilterTreeNode Node, TermGroup Parent, LogicalOperator Op)>();
                // The root is added as a group inside the new filter's Terms, not merged into
                // them.
                queue.Enqueue((root, filter.Terms, LogicalOperator.Or));
                while (queue.Count > 0)
                {
                    var (node, parent, op) = queue.Dequeue();
                    // Combining nodes without children, and leaves whose item is a group or
                    // missing, add nothing.
                    if (node.Operator != null && node.Children.Count > 0)
                    {
                        var term = parent.AddGroup(op, TermGroupItemType.Default);
                        node.Children.ForEach(x => queue.Enqueue((x, term, node.Operator.Value)));
                    }
                    else if (node.Item is { IsGroup: false })
                    {
                        // Leaf terms are added as clones, and their LogicalOperator is overwritten
                        // to fit the new position.
                        var cloneTerm = node.Item.Clone();
                        parent.Add(cloneTerm);
                        cloneTerm.LogicalOperator = op;
                    }
                }

                return filter;
            }

            /// <summary>
            /// Repeats four rules until none applies: an operator node with fewer than two children
            /// is removed and its children lifted; a node of an empty group is removed; a childless
            /// group node loses its operator; a child with its parent's operator is merged into it.
            /// Or(A, And(B)) becomes Or(A, B), And(A, And(B, C)) becomes And(A, B, C). Lifted
            /// children go to the end of the parent's list, and the root is never removed.
            /// </summary>
            public static void BasicOptimization(FilterTreeNode root)
            {
                Transform(root,
                          DeleteNode(x => x.Operator != null && x.Children.Count < 2, false),
                          DeleteNode(x => x.Item?.IsGroup == true && x.Item.AsGroup.Count == 0, false),
                          (_, c) =>
                          {
                              if (c.Children.Count == 0 && c.Item?.IsGroup == true)
                              {
                                  c.Operator = null;
                                  return true;
                              }

                              return false;
                          },
                          DeleteNode((p, c) => p.Operator != null && c.Operator != null && p.Operator == c.Operator, false));
            }

            /// <summary>
            /// Builds the raw tree and normalizes it, so callers see the simplified shape.
            /// </summary>
            public static FilterTreeNode FilterToTree(Filter filter)
            {
                var result = GenerateTree(filter);
                BasicOptimization(result);
                return result;
            }

            /// <summary>
            /// Breadth-first expansion of groups into nodes. A group whose items share one
            /// LogicalOperator becomes a node with that operator; a mixed group is split at each
            /// item marked Or into runs, each an And node under an Or node, so And binds tighter
            /// than Or, and items marked Else do not split a run. [A:Or, B:And, C:Or, D:And] gives
            /// Or(And(A, B), And(C, D)).
            /// </summary>
            private static FilterTreeNode GenerateTree(Filter filter)
            {
                var queue = new Queue<FilterTreeNode>();
                var root = new FilterTreeNode(filter.Terms);
                queue.Enqueue(root);
                while (queue.Count > 0)
                {
                    var node = queue.Dequeue();
                    // Empty groups get neither an operator nor children.
                    if (node.Item is TermGroup { Count: > 0 } group)
                    {
                        if (group.Select(x => x.LogicalOperator).Distinct().Count() == 1)
                        {
                            node.Operator = group[0].LogicalOperator;
                            var groupItems = group.Select(x => new FilterTreeNode(x)).ToArray();
                            node.Children.AddRange(groupItems);
                            groupItems.ForEach(queue.Enqueue);
                        }
                        else
                        {
                            var splittedGroup = new List<List<TermGroupItem>>();
                            var rootChildrenGroup = new List<TermGroupItem>();
                            foreach (var item in group)
                            {
                                if (item.LogicalOperator == LogicalOperator.Or)
                                {
                                    splittedGroup.Add(rootChildrenGroup);
                                    rootChildrenGroup = new List<TermGroupItem>();
                                }

                                rootChildrenGroup.Add(item);
                            }

                            splittedGroup.Add(rootChildrenGroup);
                            // When the first item is marked Or, the run before it is empty; empty
                            // runs are dropped.
                            splittedGroup.RemoveAll(x => x.Count == 0);

                            node.Operator = LogicalOperator.Or;
                            foreach (var list in splittedGroup)
                            {
                                var orNode = new FilterTreeNode(null)
                                {
                                    Operator = LogicalOperator.And,
                                };
                                node.Children.Add(orNode);
                                var groupItems = list.Select(x => new FilterTreeNode(x)).ToArray();
                                orNode.Children.AddRange(groupItems);
                                groupItems.ForEach(queue.Enqueue);
                            }
                        }
                    }
                }

                return root;
            }

            /// <summary>
            /// Builds a rule that ignores the child it is given and scans all the parent's
            /// children: matching ones are grouped by key, each group of two or more goes to
            /// aggregator, and a non-null result replaces the whole group at the end of the list.
            /// It returns false when nothing merges, which lets Transform finish.
            /// </summary>
            public static Func<FilterTreeNode, FilterTreeNode, bool> MergeChildren<TGroup>(
                Func<FilterTreeNode, FilterTreeNode, bool> predicate,
                Func<FilterTreeNode, TGroup> groupGetter,
                Func<FilterTreeNode[], TGroup, FilterTreeNode> aggregator)
            {
                return (parent, _) =>
                {
                    var pairs = parent.Children
                                      .Where(x => predicate(parent, x))
                                      .GroupBy(groupGetter)
                                      .Select(x => (Group: x.Key, Items: x.ToArray()))
                                      .Where(x => x.Items.Length > 1)
                                      .Select(x => (x.Group, x.Items, NewNode: aggregator(x.Items, x.Group)))
                                      .Where(x => x.NewNode != null)
                                      .ToArray();
                    if (pairs.Length == 0)
                    {
                        return false;
                    }

                    parent.Children.RemoveRange(pairs.SelectMany(x => x.Items).ToList());
                    parent.Children.AddRange(pairs.Select(x => x.NewNode));
                    return true;
                };
            }

            /// <summary>
            /// Shorthand for a deletion that only looks at the child.
            /// </summary>
            public static Func<FilterTreeNode, FilterTreeNode, bool> DeleteNode(Func<FilterTreeNode, bool> predicate, bool withChildren)
            {
                return DeleteNode((_, c) => predicate(c), withChildren);
            }

            /// <summary>
            /// Removes a matching child; with withChildren false its children are lifted to the end
            /// of the parent's list, with true the whole subtree is dropped.
            /// </summary>
            public static Func<FilterTreeNode, FilterTreeNode, bool> DeleteNode(Func<FilterTreeNode, FilterTreeNode, bool> predicate, bool withChildren)
            {
                return (parent, child) =>
                {
                    if (!predicate(parent, child))
                    {
                        return false;
                    }

                    parent.Children.Remove(child);
                    if (!withChildren)
                    {
                        parent.Children.AddRange(child.Children);
                    }

                    return true;
                };
            }

            /// <summary>
            /// Applies rules until a full pass changes nothing. Each change restarts from the root
            /// because the tree was edited during the walk, so a rule set that keeps reporting
            /// changes would never finish.
            /// </summary>
            public static void Transform(FilterTreeNode root, params Func<FilterTreeNode, FilterTreeNode, bool>[] transformers)
            {
                while (ApplyRules(root, transformers))
                { }
            }

            /// <summary>
            /// Breadth-first walk; for each child the rules are tried in the given order, and the
            /// first one reporting a change ends the pass at once, which also stops the foreach
            /// from going on over a list that was just modified.
            /// </summary>
            private static bool ApplyRules(FilterTreeNode root, params Func<FilterTreeNode, FilterTreeNode, bool>[] transformers)
            {
                var queue = new Queue<FilterTreeNode>();
                queue.Enqueue(root);
                while (queue.Count > 0)
                {
                    var node = queue.Dequeue();
                    if (node.Children.Count == 0)
                    {
                        continue;
                    }

                    foreach (var child in node.Children)
                    {
                        foreach (var transformer in transformers)
                        {
                            if (transformer(node, child))
                            {
                                return true;
                            }
                        }
                    }

                    node.Children.ForEach(queue.Enqueue);
                }

                return false;
            }
        }

        /// <summary>
        /// The six operators that MatchWithCustomPathGetter can evaluate;
        /// CanMatchWithCustomPathGetter checks terms against this list.
        /// </summary>
        internal static bool IsComparisonOperatorCanBeOptimized(ComparisonOperator comparisonOperator)
        {
            return comparisonOperator == ComparisonOperator.Equal ||
                   comparisonOperator == ComparisonOperator.IsOneOf ||
                   comparisonOperator == ComparisonOperator.GreaterThan ||
                   comparisonOperator == ComparisonOperator.GreaterThanOrEqual ||
                   comparisonOperator == ComparisonOperator.LessThan ||
                   comparisonOperator == ComparisonOperator.LessThanOrEqual;
        }

        /// <summary>
        /// Node equality for RemoveSharedParts: combining nodes match on operator alone, their
        /// children being paired separately, and leaves match when both items are null or IsEquals
        /// accepts them. TKey cannot be inferred, so calls without it, such as Equals(val,
        /// term.Value), bind to object.Equals.
        /// </summary>
        private static bool Equals<TKey>(FilterTreeNode first, FilterTreeNode second)
        {
            if (first.Operator != second.Operator)
            {
                return false;
            }

            if (first.Operator != null)
            {
                return true;
            }

            // Leaves differ when only one of them has an item.
            if (first.Item == null != (second.Item == null))
            {
                return false;
            }

            if (first.Item == null)
            {
                return true;
            }

            if (!IsEquals(first.Item, second.Item))
            {
                return false;
            }

            return true;
        }
    }
}

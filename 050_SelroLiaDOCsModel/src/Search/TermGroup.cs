/*
 * Keeps a search filter's conditions as a tree, where each group is an ordered list of terms and
 * nested groups. Each item's LogicalOperator links it to the item before it. Add, Insert and the
 * indexer set the child's owner, and Remove, RemoveAt and Clear clear it. Adding an item that
 * already has an owner is refused. Only a root group, which has no owner but holds a filter,
 * answers Filter directly; nested groups ask their owner chain. The AddTerm overloads build terms
 * against the filter's master group, while GroupTerms, Ungroup, Normalize and the removal helpers
 * reshape the tree and pass search rules kept by the filter along with moved items. The same tree
 * is evaluated by Match, printed as text, written to and read from XML, cloned, and converted to
 * server groups, where Else items split the list into alternatives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Model.Search.Rules;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

using DataTermGroup = SelroLia.DOCs.Data.Search.TermGroup;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
    /// <summary>
    /// Implements IList&lt;TermGroupItem&gt; over the private items list, but every mutating member
    /// also updates the child's owner. Enumeration returns the list's own enumerator, so changing
    /// the group inside a foreach over it throws InvalidOperationException.
    /// </summary>
    public class TermGroup : TermGroupItem, IList<TermGroupItem>
    {
        /// <summary>
        /// Создает корневую группу условий поиска.
        /// </summary>
        public TermGroup()
        {
        }

        /// <summary>
        /// Leaves the owner unset, so with a non-null filter the group counts as a root until it is
        /// added somewhere; GroupTerms builds its new group this way before placing it in the tree.
        /// </summary>
        internal TermGroup(Filter filter)
        {
            this.filter = filter;
        }

        /// <summary>
        /// Создает группу условий с заданной родительской группой.
        /// </summary>
        /// <param name="owner">Родительская группа.</param>
        public TermGroup(TermGroup owner)
            : base(owner)
        {
            // Copies the owner's filter field because AddTerm reads the field directly rather than
            // the Filter property.
            this.filter = owner.filter;
        }

        /// <summary>
        /// Создает группу условий с заданным отношением к предыдущему условию и с заданной родительской группой.
        /// </summary>
        /// <param name="owner">Родительская группа.</param>
        /// <param name="logicalOperator">Отношение к предыдущему условию.</param>
        public TermGroup(TermGroup owner, LogicalOperator logicalOperator, TermGroupItemType itemType = TermGroupItemType.Default)
            : base(owner, logicalOperator, itemType)
        {
            // The owner may be null here, as the private constructor below passes, which then sets
            // the field itself.
            this.filter = owner?.filter;
        }

        /// <summary>
        /// Copies source and its children under owner; the filter field stays null, so Filter
        /// resolves through the owner chain.
        /// </summary>
        public TermGroup(TermGroup source, TermGroup owner)
            : base(source, owner)
        {
            foreach (TermGroupItem item in source.items)
            {
                // The returned copy is discarded, so this loop depends on Clone(this) attaching
                // each copy to this group.
                item.Clone(this);
            }
        }

        internal TermGroup(TermGroup source, TermGroup owner, Func<TermGroupItem, bool> condition)
            : base(source, owner)
        {
            foreach (TermGroupItem item in source.items)
            {
                // A null condition keeps every child. The predicate applies only to direct
                // children, because each kept child is cloned through Clone(this) without it, so
                // nested groups are copied whole.
                if (condition?.Invoke(item) ?? true)
                {
                    item.Clone(this);
                }
            }
        }

        /// <summary>
        /// The null owner together with a non-null filter makes this copy a root bound to the given
        /// filter.
        /// </summary>
        internal TermGroup(TermGroup source, Filter filter)
            : base(source, null)
        {
            this.filter = filter;

            foreach (TermGroupItem item in source.items)
            {
                item.Clone(this);
            }
        }

        /// <summary>
        /// The cast selects the owner-taking constructor, since a bare null would also fit this
        /// constructor's Filter parameter. The filter is cloned, so the temporary group is a root
        /// with its own filter copy.
        /// </summary>
        private TermGroup(Filter filter, LogicalOperator logicalOperator, TermGroupItemType itemType = TermGroupItemType.Default)
            : this((TermGroup)null, logicalOperator, itemType)
        {
            this.filter = filter.Clone();
        }

        /// <summary>
        /// Disposes every child, nested groups through this same override, but does not remove them
        /// from the list.
        /// </summary>
        public override void Dispose()
        {
            foreach (TermGroupItem item in this.items)
            {
                item.Dispose();
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Used by the Filter property only while this group is the root; AddTerm reads it directly
        /// as the source of the master group.
        /// </summary>
        private readonly Filter filter;
        /// <summary>
        /// Order matters for Match, text output and server conversion, since each item's
        /// LogicalOperator relates it to the item before it.
        /// </summary>
        private readonly List<TermGroupItem> items = new List<TermGroupItem>();

        public Filter Filter
        {
            // Walks up the owner chain to the root; a chain that ends at a group with no filter
            // yields null, which IsValid reports as FilterNotSet.
            get { return this.IsRoot ? this.filter : this.Owner?.Filter; }
        }

        public bool IsRoot
        {
            // A group taken out of its owner becomes a root only if it still holds its own filter,
            // as groups built by the owner-taking constructors do.
            get { return this.Owner == null && this.filter != null; }
        }

        /// <summary>
        /// Lets callers treat an item as a group after checking IsGroup; sealed so subclasses keep
        /// returning themselves.
        /// </summary>
        public sealed override TermGroup AsGroup
        {
            get { return this; }
        }

        public ReferenceObjectTerm AddTerm(ParameterInfo parameter, ComparisonOperator op, object value, params ParameterGroup[] groups)
        {
            return this.AddTerm(LogicalOperator.And, parameter, op, value, groups);
        }

        /// <summary>
        /// Builds the term's path from the given groups in order, then the parameter, always on the
        /// filter's master group, and appends the term at the end of this group with lo as its link
        /// to the previous item.
        /// </summary>
        public ReferenceObjectTerm AddTerm(LogicalOperator lo, ParameterInfo parameter, ComparisonOperator op, object value, params ParameterGroup[] groups)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            ReferenceObjectTerm result = new ReferenceObjectTerm(this.filter.MasterGroup);
            result.LogicalOperator = lo;

            if (groups != null && groups.Length != 0)
            {
                foreach (ParameterGroup group in groups)
                {
                    result.Path.AddGroup(group);
                }
            }

            result.Path.AddParameter(parameter);
            // op is checked after the path is built but before Add, so a null op throws without
            // the term entering the group.
            result.Operator = op ?? throw new ArgumentNullException("op");
            result.Value = value;
            this.Add(result);
            return result;
        }

        public ReferenceObjectTerm AddTerm(SystemParameterType systemParameterType, ComparisonOperator op, object value, params ParameterGroup[] groups)
        {
            return AddTerm(LogicalOperator.And, systemParameterType, op, value, groups);
        }

        /// <summary>
        /// The parameter is looked up in the last given group, or in the filter's master group when
        /// no groups are given; groups itself must not be null because its Length is read.
        /// </summary>
        public ReferenceObjectTerm AddTerm(LogicalOperator lo, SystemParameterType systemParameterType, ComparisonOperator op, object value, params ParameterGroup[] groups)
        {
            ParameterGroup masterGroup = groups.Length == 0 ? this.filter.MasterGroup : groups[groups.Length - 1];

            if (masterGroup == null)
            {
                throw new InvalidOperationException("ParameterGroup");
            }

            // Because ?? binds tighter than ?:, the throw covers only the plain-group branch; a
            // missing parameter in a link group's slave group yields null, which the called
            // overload rejects with ArgumentNullException.
            ParameterInfo parameter = masterGroup.IsLinkGroup && !masterGroup.IsAnyReferenceLink ?
                masterGroup.SlaveGroup[systemParameterType] : masterGroup[systemParameterType] ?? throw new ArgumentException("systemParameterType");

            return AddTerm(lo, parameter, op, value, groups);
        }

        public ReferenceObjectTerm AddTerm(string path, ComparisonOperator op, object value)
        {
            return this.AddTerm(LogicalOperator.And, path, op, value);
        }
        
        /// <summary>
        /// The textual path is parsed against the filter's master group; op is checked inside the
        /// initializer, so a null op throws before anything is added.
        /// </summary>
        public ReferenceObjectTerm AddTerm(LogicalOperator lo, string path, ComparisonOperator op, object value)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            ReferenceObjectTerm result = new ReferenceObjectTerm(this.filter.MasterGroup) 
            { 
                Path = ReferencePath.Parse(path, this.filter.MasterGroup), 
                Operator = op ?? throw new ArgumentNullException("op"), 
                Value = value, 
                LogicalOperator = lo
            };

            this.Add(result);
            return result;
        }

        public ReferenceObjectTerm AddTerm(ReferencePath path, ComparisonOperator op, object value)
        {
            return this.AddTerm(LogicalOperator.And, path, op, value);
        }

        public ReferenceObjectTerm AddTerm(LogicalOperator lo, ReferencePath path, ComparisonOperator op, object value)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // A path built on any other master group is refused, with a message that includes the
            // path.
            if (path.MasterGroup != this.filter.MasterGroup)
            {
                throw new ArgumentException(string.Format(Strings.Messages.TermMasterGroupNotEqualFilterMasterGroupError, path));
            }

            ReferenceObjectTerm result = new ReferenceObjectTerm(this.filter.MasterGroup)
            {
                Path = path,
                Operator = op ?? throw new ArgumentNullException("op"),
                Value = value,
                LogicalOperator = lo
            };

            this.Add(result);
            return result;
        }

        public ReferenceObjectTerm AddTerm(Guid parameterGuid, ComparisonOperator op, object value, params ParameterGroup[] groups)
        {
            return this.AddTerm(LogicalOperator.And, parameterGuid, op, value, groups);
        }

        /// <summary>
        /// Resolves the parameter by guid. A link group is searched through its slave group, any
        /// other last group directly, and the filter's master group when no groups are given.
        /// </summary>
        public ReferenceObjectTerm AddTerm(LogicalOperator lo, Guid parameterGuid, ComparisonOperator op, object value, params ParameterGroup[] groups)
        {
            if (parameterGuid == Guid.Empty)
            {
                throw new ArgumentException(Strings.Messages.ParameterGuidNotSetException, "parameterGuid");
            }

            // The term is created before the lookup so the groups can be added to its path; if the
            // guid is not found, the exception leaves this term out of the group.
            ReferenceObjectTerm result = new ReferenceObjectTerm(this.filter.MasterGroup)
            {
                Operator = op ?? throw new ArgumentNullException("op"),
                LogicalOperator = lo
            };

            ParameterInfo parameter;

            if (groups != null && groups.Length != 0)
            {
                foreach (ParameterGroup group in groups)
                {
                    result.Path.AddGroup(group);
                }

                ParameterGroup lastGroup = groups.Last();

                if (lastGroup.IsLinkGroup)
                {
                    parameter = lastGroup.SlaveGroup.Parameters.Find(parameterGuid);
                }
                else
                {
                    parameter = lastGroup.Parameters.Find(parameterGuid); 
                }
            }
            else
            {
                parameter = this.filter.MasterGroup.Parameters.Find(parameterGuid);
            }

            // The guid's text is passed as the parameter name of the exception.
            if (parameter == null)
            {
                throw new ArgumentException(Strings.Messages.ParameterNotFoundExceptionMessage, parameterGuid.ToString());
            }

            result.Path.AddParameter(parameter);
            result.Value = value;
            this.Add(result);

            return result;
        }

        #region Группы логических отношений

        /// <summary>
        /// The new group gets this group as owner and the given link operator. It starts empty,
        /// which IsValid reports as NoConditionsInGroup until a term is added.
        /// </summary>
        public TermGroup AddGroup(LogicalOperator logicalOperator, TermGroupItemType termGroupItemType = TermGroupItemType.Default)
        {
            return new TermGroup(this, logicalOperator, termGroupItemType);
        }

        /// <summary>
        /// Перемещает указанные условия в найденной в филтре группе в созданную группу.
        /// При этом удаляет их из исходной.
        /// </summary>
        /// <param name="terms">Группируемые условия.</param>
        /// <returns>Созданная в филтре группа.</returns>
        /// <exception cref="ArgumentNullException">terms is null.</exception>
        /// <exception cref="ArgumentException">В коллекции terms есть элементы, не принадлежащие этой группе.</exception>
        public TermGroup GroupTerms(IEnumerable<TermGroupItem> terms)
        {
            if (terms == null)
            {
                throw new ArgumentNullException("terms");
            }

            // Every term must already be a direct child of this group; one foreign item rejects
            // the whole call before anything moves.
            if (terms.FirstOrDefault(o => !Contains(o)) != null)
            {
                throw new ArgumentException(Strings.Messages.CollectionContainsTermsOfOtherGroupError, "terms");
            }

            // An empty terms sequence gives IndexOf(null) = -1, so nothing changes and null is
            // returned.
            int index = IndexOf(terms.FirstOrDefault());

            if (index < 0)
            {
                return null;
            }

            // The item before the first term is remembered instead of the index, because removing
            // the terms shifts positions.
            TermGroupItem previousItem = index == 0 ? null : this.items[index - 1];

            // Built with this group's Filter and no owner, so it is a root until Insert or Add
            // below makes this group its owner.
            TermGroup result = new TermGroup(this.Filter);

            TermGroupItem firstItem = terms.First();
            LogicalOperator logicalOperator = firstItem.LogicalOperator;
            // When the first term opened an Else alternative, the new group takes over that Else,
            // and after the move each term's search rules are passed back through
            // ChangeSearchRulesOwner.
            bool makeAndRules = logicalOperator == LogicalOperator.Else;

            foreach (TermGroupItem term in terms)
            {
                // Only the first term may carry Else. It becomes And, because inside the new group
                // it is the first item and the Else now belongs to the group. An Else on a later
                // term throws after earlier terms have already moved.
                if (term.LogicalOperator == LogicalOperator.Else)
                {
                    if (term != firstItem)
                    {
                        throw new InvalidOperationException("firstItem");
                    }

                    term.LogicalOperator = LogicalOperator.And;
                }

                Remove(term);
                result.Add(term);
            }

            result.LogicalOperator = logicalOperator;

            // Example: items [A, B, C, D], grouping B and C. The previous item is A, removal
            // leaves [A, D], and index = 1, giving [A, G, D]. Grouping A and B has no previous
            // item and keeps index 0.
            if (previousItem != null)
            {
                index = IndexOf(previousItem) + 1;
            }

            // Grouping C and D from [A, B, C, D] leaves [A, B] with index 2 equal to Count, so the
            // group is appended.
            if (index >= this.items.Count)
            {
                Add(result);
            }
            else
            {
                Insert(index, result);
            }

            if (makeAndRules)
            {
                foreach (TermGroupItem term in terms)
                {
                    Filter.ChangeSearchRulesOwner(term, Filter.GetSearchRules(term));
                }
            }

            return result;
        }

        /// <summary>
        /// Перемещает указанные в содержащей данную группе группы в эту группу. При этом удаляет их из содержащей группы.
        /// </summary>
        /// <returns>Перемещенные группы.</returns>
        /// <exception cref="InvalidOperationException">Если у этой группы нет группы-владельца или она не содержит эту группу.</exception>
        public List<TermGroupItem> Ungroup()
        {
            // A root, or a group whose owner no longer lists it, cannot be ungrouped.
            if (this.Owner == null)
            {
                throw new InvalidOperationException();
            }

            int index = this.Owner.IndexOf(this);

            if (index < 0)
            {
                throw new InvalidOperationException();
            }

            // Snapshot of the moved items, returned after this group's own list has been cleared.
            List<TermGroupItem> result = new List<TermGroupItem>(this.items);

            if (items.Count > 0)
            {
                List<TermGroupItem> ownerItems = this.Owner.items;
                // Children go straight into the owner's list ahead of this group, bypassing
                // Insert, which would refuse them because they still have this group as owner.
                // Example: owner [A, G(x, y), B] becomes [A, x, y, G, B], and the Remove below
                // leaves [A, x, y, B].
                ownerItems.InsertRange(index, items);
                items.ForEach(x => x.SetOwner(this.Owner));
                // The first moved item inherits the group's link to its predecessor.
                // ownerItems[index] is that same item, and the search rules held for this group
                // are passed with it to ChangeSearchRulesOwner.
                items[0].LogicalOperator = LogicalOperator;
                Filter.ChangeSearchRulesOwner(ownerItems[index], Filter.GetSearchRules(this));
                items.Clear();
            }

            // Done last because Filter above is resolved through the owner.
            this.Owner.Remove(this);

            return result;
        }

        /// <summary>
        /// Удаляет содержащиеся в этой группе пустые группы.
        /// Возвращает удаленные группы.
        /// </summary>
        /// <param name="recursive">True - рекурсивное удаление. False - удаляются только пустые группы первого уровня.</param>
        public List<TermGroup> RemoveEmptyGroups(bool recursive = true)
        {
            List<TermGroup> result = new List<TermGroup>();

            // Children are cleaned first, so a group left empty by the recursion is removed in the
            // same call. Example: G1 holding only an empty G2 loses G2 in the nested call, then G1
            // itself is removed here. Nested calls use the default recursive = true.
            if (recursive)
            {
                foreach (TermGroupItem item in items)
                {
                    if (item.IsGroup)
                    {
                        result.AddRange(item.AsGroup.RemoveEmptyGroups());
                    }
                }
            }

            // Copied into an array first because Remove changes the list being queried.
            TermGroup[] emptyGroups = items.Where(item => item.IsGroup && item.AsGroup.Count == 0).Select(item => item.AsGroup).ToArray();

            foreach (TermGroup group in emptyGroups)
            {
                Remove(group);
            }

            result.AddRange(emptyGroups);

            return result;
        }

        /// <summary>
        /// Для групп в которых только 1 элемент либо совсем нету элементов.
        /// отменяет группировку. Рекурсивно. Возвращает удаленные или разгруппированные группы.
        /// </summary>
        /// <returns>Возвращаются группы, которые были или разгруппированы или удалены.</returns>
        public List<TermGroup> Normalize()
        {
            List<TermGroup> result = new List<TermGroup>();

            // Бежим по ВСЕЙ коллекции, т.к. во время прохода коллекция изменяется.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].IsGroup)
                {
                    TermGroup group = items[i].AsGroup;

                    // Groups with two or more items stay and are normalized inside; a group with
                    // one item is dissolved and an empty one removed.
                    if (group.Count > 1)
                    {
                        result.AddRange(group.Normalize());
                    }
                    else
                    {
                        if (group.Count == 1)
                        {
                            group.Ungroup();
                        }
                        else
                        {
                            Remove(group);
                        }

                        result.Add(group);
                        // Both branches take the group out of position i, so i steps back to
                        // revisit that slot. After Ungroup the lone child sits at i, so if it is a
                        // group it is checked too. Example: [A, G(H(x))] becomes [A, H(x)] and
                        // then [A, x], with G and H both returned.
                        i--;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Удаляет содержащиеся в этой группе ошибочные элементы. В том числе отсутствующие параметры.
        /// Возвращает удаленные элементы.
        /// </summary>
        /// <param name="recursive">True - рекурсивное удаление. False - удаляются только ошибочные элементы первого уровня.</param>
        public List<TermGroupItem> RemoveErrorItems(bool recursive = true)
        {
            // ToList materializes the query before Remove changes the list; only direct children
            // flagged IsError are taken here.
            List<TermGroupItem> result = items.Where(item => item.IsError).ToList();

            foreach (TermGroupItem item in result)
            {
                Remove(item);
            }

            //Пустые группы - тоже ошибочные. Удалим их тоже.
            result.AddRange(RemoveEmptyGroups(false).Cast<TermGroupItem>());

            // Recursion runs only on groups that survived the removals above, and their results
            // are appended to this list.
            if (recursive)
            {
                foreach (TermGroup group in items.Where(item => item.IsGroup).OfType<TermGroup>())
                {
                    result.AddRange(group.RemoveErrorItems());
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Проверяет соответствие объекта условиям фильтра.
        /// Вычисления выполняются последовательно, слева направо, без учета приоритетов логических операторов.
        /// </summary>
        /// <param name="obj">Проверяемый объект.</param>
        /// <returns>True - объект соответствует условиям фильтра. Иначе - false.</returns>
        public override bool Match(object obj, MacroContext formulaContext = null)
        {
            // An empty group matches any object.
            if (items.Count == 0)
            {
                return true;
            }

            // Checks only this group's own state, leaving nested groups to their own Match; with
            // throwOnError set, a failing check throws rather than returning false.
            if (!IsValid(formulaContext, throwOnError: true, recursive: false))
            {
                return false;
            }

            bool result = items[0].Match(obj, formulaContext);

            if (items.Count > 1)
            {
                // Both Or and Else start a new alternative, so the list is read as alternatives of
                // And-chains, each beginning at such an item.
                bool Func(TermGroupItem item) => item.LogicalOperator == LogicalOperator.Else || item.LogicalOperator == LogicalOperator.Or;

                int nextElseRuleIndex = items.FindIndex(1, Func);

                // Example: [A, B, C Or, D], so nextElseRuleIndex = 2. If A and B match, reaching
                // index 2 returns true without evaluating C or D. If A or B fails, the loop jumps
                // to index 2, finds no later alternative (-1), evaluates C, and D only if C
                // matched; a failure there returns false.
                for (int i = 1; i < items.Count; i++)
                {
                    if (result)
                    {
                        if (i == nextElseRuleIndex)
                        {
                            return true;
                        }
                        else
                        {
                            result = result && items[i].Match(obj, formulaContext);
                        }
                    }
                    else
                    {
                        if (nextElseRuleIndex < 0)
                        {
                            return false;
                        }

                        // The alternative's first item is matched right here, and the loop's i++
                        // then moves past it.
                        i = nextElseRuleIndex;
                        nextElseRuleIndex = items.FindIndex(nextElseRuleIndex + 1, Func);

                        result = items[i].Match(obj, formulaContext);
                    }
                }
            }

            return result;
        }

        protected override bool IsValid(MacroContext formulaContext, bool throwOnError)
        {
            // Validation requested from outside always descends into children.
            return IsValid(formulaContext, throwOnError, true);
        }

        private bool IsValid(MacroContext formulaContext, bool throwOnError, bool recursive)
        {
            if (Filter == null)
            {
                if (throwOnError)
                {
                    throw new TermGroupItemNotValidException(Strings.Messages.FilterNotSet, this);
                }

                return false;
            }

            // The filter's top-level Terms group skips the base checks and may be empty; any other
            // group must pass them and hold at least one item.
            if (Filter.Terms != this && !base.IsValid(formulaContext, throwOnError))
            {
                return false;
            }

            if (Filter.Terms != this && items.Count == 0)
            {
                if (throwOnError)
                {
                    throw new TermGroupItemNotValidException(Strings.Messages.NoConditionsInGroup, this);
                }

                return false;
            }

            // Nested groups recurse through this method and terms go through Validate; the first
            // failure stops the walk.
            if (recursive)
            {
                foreach (TermGroupItem item in items)
                {
                    if (item.IsGroup)
                    {
                        if (!item.AsGroup.IsValid(formulaContext, throwOnError, true))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!item.Validate(formulaContext, throwOnError))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // A null offset keeps the whole tree on one line, without line breaks or indentation.
            Append(builder, null);
            return builder.ToString();
        }

        /// <summary>
        /// Получить текст группы.
        /// </summary>
        public string GetText()
        {
            StringBuilder builder = new StringBuilder();
            // An empty offset switches Append to multi-line output, with each nesting level
            // indented by four more spaces.
            Append(builder, string.Empty);
            return builder.ToString();
        }

        /// <summary>
        /// The first item's logical operator is never printed, since it has no predecessor in the
        /// text.
        /// </summary>
        private void Append(StringBuilder builder, string offset)
        {
            for (int i = 0; i < items.Count; ++i)
            {
                TermGroupItem item = items[i];

                if (i > 0)
                {
                    item.AppendLogicalOperator(builder, offset);
                }

                if (item.IsGroup)
                {
                    if (item.Not)
                    {
                        builder.Append(Strings.Texts.NotText);
                    }

                    // With a non-null offset, a nested group is written as the offset and a line
                    // break, its name and '(', its items with the offset grown by four spaces,
                    // then a line break, the outer offset and ')'.
                    if (offset == null)
                    {
                        // empty first line offset
                        item.AsGroup.AppendGroupName(builder);
                        builder.Append('(');
                    }
                    else
                    {
                        builder.Append(offset).AppendLine();
                        item.AsGroup.AppendGroupName(builder);
                        builder.Append('(');
                    }

                    item.AsGroup.Append(builder, offset == null ? null : offset + "    ");

                    if (offset != null)
                    {
                        builder.AppendLine().Append(offset);
                    }

                    builder.Append(')');
                }
                else
                {
                    if (offset == null)
                    {
                        // empty first line offset
                        builder.Append(item.ToString());
                    }
                    else
                    {
                        builder.Append(offset).Append(item.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to print a name before a nested group's '('; this class prints
        /// nothing.
        /// </summary>
        protected virtual void AppendGroupName(StringBuilder builder)
        {
        }

        #region IList<TermGroupItem> Members

        public int IndexOf(TermGroupItem item)
        {
            return this.items.IndexOf(item);
        }

        public void Insert(int index, TermGroupItem item)
        {
            // Like Add and the indexer setter, refuses an item that already has an owner, so
            // moving an item requires removing it from its group first.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.Owner != null)
            {
                throw new ArgumentException(Strings.Messages.GroupAlreadyContainsItemError, "item");
            }

            this.items.Insert(index, item);
            item.SetOwner(this);
        }

        /// <summary>
        /// Obmen mestami dvyx uslownyx vyrazhenij.
        /// </summary>
        /// <param name="firstItem">Pervaya uslovnaya konstrukciya.</param>
        /// <param name="secondItem">Vtoraya uslovnaya konstrukciya.</param>
        /// <param name="exchangeLogicalOperator">True - obmenyat' logicheskimi operatorami, False - obmenyat' tol'ko mestami.</param>
        public void Exchange(TermGroupItem firstItem, TermGroupItem secondItem, bool exchangeLogicalOperator = false)
        {
            if (firstItem == null)
            {
                throw new ArgumentNullException("firstItem");
            }

            if (secondItem == null)
            {
                throw new ArgumentNullException("secondItem");
            }

            TermGroup firstItemOwner = firstItem.Owner;
            TermGroup secondItemOwner = secondItem.Owner;

            if (firstItemOwner != secondItemOwner)
            {
                throw new InvalidOperationException("Owner");
            }

            // Indices come from this group's list, while ownership was compared only between the
            // two items; an item missing from this list gives -1, and the assignment throws
            // ArgumentOutOfRangeException.
            int firstItemIndex = this.items.IndexOf(firstItem);
            int secondItemIndex = this.items.IndexOf(secondItem);

            this.items[firstItemIndex] = secondItem;
            this.items[secondItemIndex] = firstItem;

            if (exchangeLogicalOperator)
            {
                // Computed after the positions are swapped but before the operators are. It is
                // true when one item now sits at index 0 and that first item carries Else; the
                // search rules of both items are then passed to ChangeSearchRulesOwner.
                bool makeAndRules = Math.Min(firstItemIndex, secondItemIndex) == 0 && items[0].LogicalOperator == LogicalOperator.Else;

                (firstItem.LogicalOperator, secondItem.LogicalOperator) = (secondItem.LogicalOperator, firstItem.LogicalOperator);

                if (makeAndRules)
                {
                    IReadOnlyCollection<SearchRule> firstItemSearchRules = Filter.GetSearchRules(firstItem);
                    IReadOnlyCollection<SearchRule> secondItemSearchRules = Filter.GetSearchRules(secondItem);

                    Filter.ChangeSearchRulesOwner(firstItem, firstItemSearchRules);
                    Filter.ChangeSearchRulesOwner(secondItem, secondItemSearchRules);
                }
            }
        }

        public void RemoveAt(int index)
        {
            // The item is read first so its owner can be cleared after it leaves the list; an
            // out-of-range index throws before anything changes.
            TermGroupItem item = this[index];
            items.RemoveAt(index);
            item.SetOwner(null);
        }

        public TermGroupItem this[int index]
        {
            get
            {
                return this.items[index];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // An owned value is refused before the list changes; otherwise the new item is
                // attached before the replaced one is detached.
                if (value.Owner != null)
                {
                    throw new ArgumentException(Strings.Messages.GroupAlreadyContainsItemError, "value");
                }

                TermGroupItem oldItem = this[index];
                this.items[index] = value;
                value.SetOwner(this);
                oldItem.SetOwner(null);
            }
        }

        #endregion

        #region ICollection<FilterTerm> Members

        public void Add(TermGroupItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.Owner != null)
            {
                throw new ArgumentException(Strings.Messages.GroupAlreadyContainsItemError, "item");
            }

            this.items.Add(item);
            item.SetOwner(this);
        }

        public void Clear()
        {
            // Detaches the whole subtree: nested groups are emptied first, each direct child then
            // loses its owner, and the list is cleared only after the foreach ends.
            foreach (TermGroupItem item in items)
            {
                if (item.IsGroup)
                {
                    item.AsGroup.Clear();
                }

                item.SetOwner(null);
            }

            items.Clear();
        }

        public bool Contains(TermGroupItem item)
        {
            // Looks only at direct children, using the list's default equality.
            return items.Contains(item);
        }

        public void CopyTo(TermGroupItem[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(TermGroupItem item)
        {
            // The owner is cleared only when the item was actually in this group, so removing a
            // foreign item leaves its owner unchanged.
            if (this.items.Remove(item))
            {
                item.SetOwner(null);
                return true;
            }

            return false;
        }

        #endregion

        #region IEnumerable<FilterTerm> Members

        public IEnumerator<TermGroupItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Сериализация в код

        /// <summary>
        /// Gives each item type in the tree a unique element name in the shared dictionary: the
        /// type's short name, or that name with 1, 2 and so on appended when another type already
        /// has it. Example: two types both called Term in different namespaces get Term and Term1.
        /// </summary>
        internal void GenerateElementNames(Dictionary<Type, string> elementNames)
        {
            foreach (TermGroupItem item in this.items)
            {
                Type type = item.GetType();

                if (!elementNames.ContainsKey(type))
                {
                    string name = type.Name;
                    int n = 1;

                    while (elementNames.ContainsValue(name))
                    {
                        name = type.Name + n++;
                    }

                    elementNames.Add(type, name);
                }

                if (item.IsGroup)
                {
                    item.AsGroup.GenerateElementNames(elementNames);
                }
            }
        }

        /// <summary>
        /// Reads the group's own data while the reader sits on its start tag, then its children up
        /// to the matching end tag; types maps element names back to types and must mirror the
        /// names used when writing.
        /// </summary>
        internal void Read(XmlReader reader, Dictionary<string, Type> types)
        {
            ReadXml(reader);

            // IsEmptyElement must be read before ReadStartElement moves past the tag, because an
            // empty element has no end tag to consume.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmptyElement)
            {
                return; // Не надо вызывать увеличение счетчика, т.к. не было вызова Skip.
            }

            TermGroupItem lastItem = null;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (types.TryGetValue(reader.Name, out Type type))
                {
                    // Each mapped type needs a public parameterless constructor for
                    // Activator.CreateInstance.
                    object item = Activator.CreateInstance(type);

                    if (item is TermGroupItem termGroupItem)
                    {
                        lastItem = termGroupItem;
                        // Added before reading so that a nested group can resolve Filter through
                        // this group while its own search rules are read.
                        Add(lastItem);

                        if (lastItem.IsGroup)
                        {
                            lastItem.AsGroup.Read(reader, types);
                        }
                        else
                        {
                            lastItem.AsTerm.Read(reader);
                        }
                    }
                    else if (item is SearchRule searchRule)
                    {
                        // A search rule attaches to the item read just before it, matching Write,
                        // which emits each item's rules right after that item; a rule before any
                        // item passes null as the owner.
                        int order = SearchRule.GetOrderFromXml(reader);
                        Filter.AddSearchRuleByOrder(lastItem, searchRule, order);
                        searchRule.ReadXml(reader);
                    }
                    else
                    {
                        // Elements with an unknown name, or whose type is neither an item nor a
                        // rule, are skipped whole.
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        internal void Write(XmlWriter writer, Dictionary<Type, string> elementNames)
        {
            // Writes the group's own data, then each child as an element named from elementNames,
            // followed by that child's search rules as sibling elements; a child whose type has no
            // name is left out together with its rules.
            WriteXml(writer);

            foreach (TermGroupItem item in this.items)
            {
                if (elementNames.TryGetValue(item.GetType(), out string name))
                {
                    writer.WriteStartElement(name);

                    if (item.IsGroup)
                    {
                        item.AsGroup.Write(writer, elementNames);
                    }
                    else
                    {
                        item.AsTerm.Write(writer);
                    }

                    writer.WriteEndElement();

                    WriteSearchRules(writer, elementNames, Filter.GetSearchRules(item));
                }
            }
        }

        private static void WriteSearchRules(XmlWriter writer, Dictionary<Type, string> elementNames, IEnumerable<SearchRule> searchRules)
        {
            // Each rule type must have a name in elementNames; an unnamed one throws
            // NotSupportedException with the type name, possibly after earlier rules were already
            // written.
            if (searchRules.IsNullOrEmpty())
            {
                return;
            }

            foreach (SearchRule searchRule in searchRules)
            {
                Type type = searchRule.GetType();

                if (!elementNames.TryGetValue(type, out string name))
                {
                    throw new NotSupportedException(type.Name);
                }

                writer.WriteStartElement(name);
                searchRule.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region Клонирование

        public TermGroup Clone(Filter newFilter)
        {
            // Makes a root copy bound to newFilter, then passes the original and the copy to
            // newFilter.ReplaceSearchRuleOwner.
            TermGroup result = new TermGroup(this, newFilter);
            newFilter.ReplaceSearchRuleOwner(this, result);
            return result;
        }

        public override TermGroupItem Clone(TermGroup owner)
        {
            TermGroup result = new TermGroup(this, owner);
            // owner may be null, in which case no filter is told about the copy.
            owner?.Filter?.ReplaceSearchRuleOwner(this, result);
            return result;
        }

        internal override TermGroupItem Clone(TermGroup owner, Func<TermGroupItem, bool> condition)
        {
            TermGroup result = new TermGroup(this, owner, condition);

            // Unlike Clone(owner), this variant needs a non-null owner.
            owner.Filter.ReplaceSearchRuleOwner(this, result);

            return result;
        }

        #endregion

        #region Серверные функции

        internal override Data.Search.TermGroupItem ToServerItem(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
        {
            return ToServerGroupCore(formulaContext, ref configurationSettings);
        }

        /// <summary>
        /// Splits the items at each Else after the first into consecutive segments, converts each
        /// with ToServerGroupCore, and wraps them in an ELSE group. Each segment carries the search
        /// rules of its first item, the first segment those of this group. Example: [A, B, C Else,
        /// D, E Else] gives [A, B] with this group's rules, [C, D] with C's and [E] with E's.
        /// </summary>
        internal DataTermGroup ToServerGroup(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
        {
            DataTermGroup serverFilterTerms = null;
            const Data.Search.LogicalOperator serverFilterTermsLogicalOperator = Data.Search.LogicalOperator.ELSE;
            // Segments are temporary root groups with a cloned filter, so cloning items into them
            // does not change this tree.
            TermGroup currentTerms = new TermGroup(Filter, LogicalOperator, ItemType);
            try
            {
                TermGroupItem searchRulesOwner = this;
                bool isFirstItem = true;

                foreach (TermGroupItem item in this)
                {
                    if (!isFirstItem && item.LogicalOperator == LogicalOperator.Else)
                    {
                        if (serverFilterTerms == null)
                        {
                            serverFilterTerms = new DataTermGroup(Data.Search.TermGroupItemType.Default)
                            { 
                                Operator = serverFilterTermsLogicalOperator 
                            };
                        }

                        AddTermGroupWithSearchRules(serverFilterTerms, currentTerms, searchRulesOwner, formulaContext, ref configurationSettings);
                        searchRulesOwner = item;
                        currentTerms.Dispose();
                        // Each finished segment is disposed before the next one starts, and the
                        // last one is disposed in finally.
                        currentTerms = new TermGroup(Filter, LogicalOperator, ItemType);
                    }

                    item.Clone(currentTerms);
                    isFirstItem = false;
                }

                if (serverFilterTerms != null)
                {
                    AddTermGroupWithSearchRules(serverFilterTerms, currentTerms, searchRulesOwner, formulaContext, ref configurationSettings);
                }
                else
                {
                    // Without any Else the group is converted as a whole and takes the rules
                    // returned by ToServerSearchRules(null).
                    serverFilterTerms = ToServerGroupCore(formulaContext, ref configurationSettings);
                    serverFilterTerms.SearchRules = Filter.ToServerSearchRules(null);
                }

                return serverFilterTerms;
            }
            finally
            {
                currentTerms?.Dispose();
            }
        }

        private static void AddTermGroupWithSearchRules(DataTermGroup serverFilterTerms, TermGroup currentTerms,
            TermGroupItem searchRulesOwner, MacroContext macroContext, ref ConfigurationSettings configurationSettings)
        {
            // A group owning the rules answers Filter itself, while a term reaches it through its
            // owning group.
            Filter filter = (searchRulesOwner as TermGroup ?? searchRulesOwner.Owner).Filter;

            DataTermGroup serverFilterTermGroup = currentTerms.ToServerGroupCore(macroContext, ref configurationSettings);
            serverFilterTermGroup.SearchRules = filter.ToServerSearchRules(searchRulesOwner);
            serverFilterTerms.Add(serverFilterTermGroup);
        }

        /// <summary>
        /// The first item's logical operator is ignored, and the later items' operators decide the
        /// shape. If they are all equal, that operator becomes the root's, cast directly to the
        /// server enum; a single item keeps the default AND.
        /// </summary>
        private DataTermGroup ToServerGroupCore(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
        {
            DataTermGroup root = BuildServerTermGroup(ItemType);
            DataTermGroup previousGroup = root;
            root.Not = Not;
            bool needCreateSubItems = false;
            
            if (items.Count > 1)
            {
                // Mixed operators turn the root into OR over AND chains, each new chain starting
                // at an Or item. Example: [A, B And, C Or, D And] gives OR(AND(A, B), AND(C, D));
                // And and Else items stay in the current chain.
                needCreateSubItems = items.Skip(1).FirstOrDefault(item => item.LogicalOperator != items[1].LogicalOperator) != null;

                if (needCreateSubItems)
                {
                    const Data.Search.LogicalOperator rootLogicalOperator = Data.Search.LogicalOperator.OR;
                    root.Operator = rootLogicalOperator;

                    previousGroup = new DataTermGroup(Data.Search.TermGroupItemType.Default)
                    {
                        Operator = Data.Search.LogicalOperator.AND,
                        Items = new List<Data.Search.TermGroupItem>()
                    };
                    root.Items.Add(previousGroup);
                }
                else
                {
                    root.Operator = (Data.Search.LogicalOperator)items[1].LogicalOperator;
                }
            }

            foreach (TermGroupItem item in items)
            {
                if (needCreateSubItems && item != items[0] && item.LogicalOperator == LogicalOperator.Or)
                {
                    previousGroup = BuildServerTermGroup(item.ItemType);
                    root.Items.Add(previousGroup);
                }

                Data.Search.TermGroupItem result = item.ToServerItem(formulaContext, ref configurationSettings);

                // Items that convert to null are dropped, so a chain can end up empty.
                if (result != null)
                {
                    previousGroup.Items.Add(result);
                }
            }

            return root;
        }

        internal override void BuildLoadOptions(MacroContext formulaContext, ref LoadOptionsParameters loadOptions)
        {
            BuildLoadOptionsCore(formulaContext, ref loadOptions);
        }

        /// <summary>
        /// Forwards to each child in list order, passing the caller's options by reference so every
        /// child works on the same variable.
        /// </summary>
        internal void BuildLoadOptionsCore(MacroContext formulaContext, ref LoadOptionsParameters loadOptions)
        {
            foreach (TermGroupItem item in items)
            {
                item.BuildLoadOptions(formulaContext, ref loadOptions);
            }
        }

        internal override void BuildConfigurationSettings(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
        {
            BuildConfigurationSettingsCore(formulaContext, ref configurationSettings);
        }

        /// <summary>
        /// Same ordered forwarding as BuildLoadOptionsCore, applied to the configuration settings.
        /// </summary>
        internal void BuildConfigurationSettingsCore(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
        {
            foreach (TermGroupItem item in items)
            {
                item.BuildConfigurationSettings(formulaContext, ref configurationSettings);
            }
        }

        /// <summary>
        /// Always starts with AND and an empty list; callers that need another operator overwrite
        /// it, as ToServerGroupCore does for its root.
        /// </summary>
        internal static DataTermGroup BuildServerTermGroup(TermGroupItemType itemType, bool not = false)
        {
            // The client and server item kinds have the same members and numbers.
            return new DataTermGroup((Data.Search.TermGroupItemType)itemType)
            {
                Operator = Data.Search.LogicalOperator.AND,
                Items = new List<Data.Search.TermGroupItem>(),
                Not = not,
            };
        }

        #endregion

        #region Макросы

        /// <summary>
        /// Collects parameters from the whole subtree by forwarding to each child.
        /// </summary>
        internal override void GetParameters(DomainObjectCollection<ParameterInfo>.CreationHelper parameters)
        {
            foreach(TermGroupItem item in items)
            {
                item.GetParameters(parameters);
            }
        }

        /// <summary>
        /// Forwards variable substitution to each child, and nested groups recurse in turn.
        /// </summary>
        public override void ReplaceVariablesByValues()
        {
            foreach (TermGroupItem item in this.items)
            {
                item.ReplaceVariablesByValues();
            }
        }

        /// <summary>
        /// Forwards substitution of a single named variable through the subtree in the same way.
        /// </summary>
        internal override void ReplaceVariableByValue(string variableName)
        {
            foreach (TermGroupItem item in this.items)
            {
                item.ReplaceVariableByValue(variableName);
            }
        }

        #endregion
    }
}

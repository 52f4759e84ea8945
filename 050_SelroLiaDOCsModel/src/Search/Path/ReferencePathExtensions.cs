using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Методы расширения для <see cref="ReferencePath"/>.
    /// </summary>
    public static class ReferencePathExtensions
    {
        #region Public Methods

        /// <summary>
        /// Проверяет, является ли путь пустым.
        /// </summary>
        /// <param name="path">Проверяемый путь.</param>
        /// <param name="skipParameterGroups">Пропускать элементы типа <see cref="PathItemType.ParameterGroup"/>.</param>
        /// <returns><see langword="true"/>, если путь пустой, иначе, <see langword="false"/>.</returns>
        public static bool IsEmptyPath(this ReferencePath path, bool skipParameterGroups)
        {
            // A path of one item holds only its root, and a null path is treated the same way, so
            // both count as empty.
            if (path != null && path.Count != 1)
            {
                if (skipParameterGroups)
                {
                    // With skipParameterGroups, a path counts as empty when, after the root, it
                    // holds only plain parameter groups (not one-to-many or hierarchy tables) or
                    // system parameters.
                    return path.Skip(1).All(x =>
                    {
                        if (x.Type == PathItemType.ParameterGroup && x is GroupPathItem gpi)
                        {
                            if (!gpi.Group.IsTableOneToMany && !gpi.Group.IsHierarchyTable)
                            {
                                return true;
                            }
                        }

                        if (x.Type == PathItemType.SystemParameters)
                        {
                            return true;
                        }

                        return false;
                    });
                }

                // Without skipping, any step after the root makes the path non-empty.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Проверяет, является ли путь пустым.
        /// </summary>
        /// <param name="path">Проверяемый путь.</param>
        /// <returns><see langword="true"/>, если путь пустой, иначе, <see langword="false"/>.</returns>
        public static bool IsEmptyPath(this ReferencePath path)
        {
            return path.IsEmptyPath(false);
        }

        /// <summary>
        /// Пытается добавить в путь копию заданного элемента.
        /// </summary>
        /// <param name="path">Путь, в который добавляется элемент.</param>
        /// <param name="item">Добавляемый элемент.</param>
        /// <returns><see langword="true"/>, если элемент добавлен, иначе, <see langword="false"/>.</returns>
        public static bool TryAddCopy(this ReferencePath path, PathItem item)
        {
            bool CanAddParameter(ParameterInfo parameter)
            {
                // A parameter fits if it belongs to the path's output group, or to the group of
                // the current step.
                if (path.GetOutputGroup() == parameter.Group)
                {
                    return true;
                }

                // A system parameter after a system-parameters step is matched on that step's
                // group only; the checks below are not tried.
                if (path.CurrentItem is SystemParametersPathItem systemParametersPathItem && parameter.IsSystem)
                {
                    return systemParametersPathItem.Group.Guid == parameter.Group.Guid;
                }

                if (path.CurrentItem is GroupPathItem groupPathItem && groupPathItem.Group.Guid == parameter.Group.Guid)
                {
                    return true;
                }

                if (path.CurrentItem is ExtendedGroupPathItem extendedGroupPathItem && extendedGroupPathItem.Group.Guid == parameter.Group.Guid)
                {
                    return true;
                }

                return false;
            }

            // Null arguments give false instead of throwing, so callers can chain through this
            // method.
            if (path == null || item == null)
            {
                return false;
            }

            if (item is ParameterPathItem parameterPathItem && !CanAddParameter(parameterPathItem.Parameter))
            {
                return false;
            }

            PathItem copyItem;

            // A missing copy in the parent throws in FindCopyInParent; here that is turned into a
            // false result.
            try
            {
                copyItem = item.FindCopyInParent(path.CurrentItem);
            }
            catch (Exception)
            {
                return false;
            }

            if (copyItem == null)
            {
                return false;
            }

            return path.TryAdd(copyItem);
        }

        /// <summary>
        /// Разбивает путь на все подпути по заданному условию для разбиения.
        /// </summary>
        /// <param name="path">Разбиваемый путь.</param>
        /// <param name="predicate">Условие для разбиения.</param>
        /// <returns>Массив путей.</returns>
        public static ReferencePath[] SplitPath(this ReferencePath path, Func<PathItem, bool> predicate)
        {
            if (path == null || predicate == null)
            {
                return null;
            }

            // Splits repeat until no piece splits further; each pass splits every piece at its
            // first matching step.
            var result = new[] { path };
            var collector = new List<ReferencePath>();

            bool again = true;

            while (again)
            {
                again = false;

                foreach (var item in result)
                {
                    var splitItems = item.TrySplitPath(predicate);
                    if (splitItems == null)
                    {
                        collector.Add(item);
                    }
                    else
                    {
                        collector.AddRange(splitItems);
                        // Any successful split triggers another pass so that the new pieces are
                        // also checked.
                        again = true;
                    }
                }

                result = collector.ToArray();
                collector.Clear();
            }

            return result;
        }

        /// <summary>
        /// Пытается разбить путь на подпути из трех путей <paramref name="path"/> по первому элементу, удовлетворяющему условию до <paramref name="predicate"/>.
        /// </summary>
        /// <param name="path">Разбиваемый путь.</param>
        /// <param name="predicate">Условие разбиения.</param>
        /// <returns><see langword="null"/>, если путь не может быть разбит по этому правилу, иначе, массив путей, на которые был разбит <paramref name="path"/>.</returns>
        public static ReferencePath[] TrySplitPath(this ReferencePath path, Func<PathItem, bool> predicate)
        {
            return path.TrySplitPath(path.GetPathItemIndex(predicate));
        }

        /// <summary>
        /// Пытается разбить путь на подпути из трех путей <paramref name="path"/> по элементу с заданным <paramref name="index"/>.
        /// </summary>
        /// <param name="path">Разбиваемый путь.</param>
        /// <param name="index">Индекс разбиения.</param>
        /// <returns><see langword="null"/>, если путь не может быть разбит по этому индексу, иначе, массив путей, на которые был разбит <paramref name="path"/>.</returns>
        public static ReferencePath[] TrySplitPath(this ReferencePath path, int index)
        {
            if (path.IsEmptyPath())
            {
                return null;
            }

            // Index 0 is the root, which yields an empty "before" piece, so it never produces a
            // split on its own.
            if (index < 0 || index >= path.Count)
            {
                return null;
            }

            // The path is cut into what comes before the step, the step alone and what follows;
            // e.g. for 5 items and index 2 the pieces are [0..1], [2] and [3..4].
            var before = path.SubPath(index);
            var current = path.SubPath(index, 1);
            var after = path.SubPath(index + 1, path.Count);

            // Empty or missing pieces are dropped; if only one piece is left, nothing was split.
            var result = new[] { before, current, after }
                .SkipNulls()
                .Where(x => !x.IsEmptyPath())
                .ToArray();

            if (result.Length == 1)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Возвращает индекс первого путевого элемента, удовлетворяющего заданному условию.
        /// </summary>
        /// <param name="path">Путь, относительно которого происходит проверка.</param>
        /// <param name="predicate">Условие для проверки.</param>
        /// <returns>Индекс путевого элемента, <c>-1</c>, если не удовлетворяет условию.</returns>
        public static int GetPathItemIndex(this ReferencePath path, Func<PathItem, bool> predicate)
        {
            if (path.IsEmptyPath())
            {
                return -1;
            }

            // The search starts at 1 so the root is never matched.
            for (int i = 1; i < path.Count; i++)
            {
                if (predicate(path[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Склеивает пути.
        /// </summary>
        /// <param name="first">Первый путь.</param>
        /// <param name="second">Второй путь.</param>
        /// <returns>Путь, полученный в результате склейки.</returns>
        public static ReferencePath ConcatPath(this ReferencePath first, ReferencePath second)
        {
            static ParameterGroup NormalizeMaster(ParameterGroup master)
            {
                if (master.IsHierarchyTable || master.IsTableOneToMany)
                {
                    return master;
                }

                // Plain parameter groups are compared through their reference group, which is the
                // same normalisation GetOutputGroup uses.
                return master.ReferenceGroup;
            }

            if (first == null || second == null)
            {
                return null;
            }

            // The second path must start where the first path ends, or the two cannot be joined.
            if (first.GetOutputGroup() != NormalizeMaster(second.MasterGroup))
            {
                return null;
            }

            var result = first.Clone();

            // The second path's root is skipped because the first path's output group already
            // plays that role.
            foreach (var item in second.Skip(1))
            {
                if (result.TryAddCopy(item) == false)
                {
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Разворачивает путь наоборот.
        /// </summary>
        /// <param name="path">Путь, который необходимо развернуть.</param>
        /// <returns>Развернутый путь.</returns>
        public static ReferencePath ReversePath(this ReferencePath path)
        {
            if (path == null)
            {
                return null;
            }

            var outputGroup = path.GetOutputGroup();
            if (outputGroup == null)
            {
                return null;
            }

            // The reversed path starts from the original's output group and replays the steps
            // backwards, each turned into its opposite step.
            var result = new ReferencePath(outputGroup);

            foreach (var item in path.Skip(1).Reverse())
            {
                bool addItemResult;

                if (item is AllParentObjectsPathItem)
                {
                    addItemResult = result.AddAllChildObjects(false);
                }
                else if (item is AllChildObjectsPathItem)
                {
                    addItemResult = result.AddAllParentObjects(false);
                }
                else if (item is ChildObjectsPathItem ||
                         item is ChildHierarchyLinksPathItem)
                {
                    addItemResult = result.AddParentObject(false);
                }
                else if (item is ParentObjectPathItem ||
                         item is ParentHierarchyLinksPathItem)
                {
                    addItemResult = result.AddChildObjects(false);
                }
                else if (item is NomenclatureObjectPathItem)
                {
                    addItemResult = result.AddLinkedObject(false);
                }
                else if (item is LinkedObjectPathItem)
                {
                    addItemResult = result.AddNomenclatureObject(false);
                }
                else if (item is GroupPathItem gpi)
                {
                    // Only non-reference link groups can be inverted, by using the swapped link; a
                    // one-to-many table reverses to its master object.
                    if (gpi.Group.IsLinkGroup && !gpi.Group.IsAnyReferenceLink)
                    {
                        var linkedGroup = gpi.Group.GetSwappedLink();
                        addItemResult = result.AddGroup(linkedGroup, false);
                    }
                    else if (gpi.Group.IsTableOneToMany)
                    {
                        addItemResult = result.AddMasterObject(false);
                    }
                    else
                    {
                        addItemResult = false;
                    }
                }
                else
                {
                    // Any step with no known inverse makes the whole reversal fail with null.
                    addItemResult = false;
                }

                if (addItemResult == false)
                {
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Получает группу исходящих параметров пути.
        /// </summary>
        /// <param name="path">Путь, группу параметров которого необходимо получить.</param>
        /// <returns>Группа исходящих параметров пути.</returns>
        public static ParameterGroup GetOutputGroup(this ReferencePath path)
        {
            if (path == null)
            {
                return null;
            }

            if (path.CurrentItem is GroupPathItem gpi)
            {
                var group = gpi.Group;

                // For a link group the output is the slave side of the link.
                if (group.IsLinkGroup)
                {
                    group = group.SlaveGroup;
                }

                if (group == null)
                {
                    return null;
                }

                // Plain groups output their reference group; hierarchy and one-to-many tables are
                // outputs in their own right.
                if (!group.IsHierarchyTable && !group.IsTableOneToMany)
                {
                    return group.ReferenceGroup;
                }

                return group;
            }

            return null;
        }

        /// <summary>
        /// Создает подпуть заданного пути по индексу элементов.
        /// </summary>
        /// <param name="source">Путь, из которого необходимо создать подпуть.</param>
        /// <param name="start">Начальный элемент подпути в данной последовательности.</param>
        /// <param name="count">Количество копируемых элементов в данной последовательности.</param>
        /// <returns>Подпуть заданного пути.</returns>
        public static ReferencePath SubPath(this ReferencePath source, int start, int count)
        {
            if (source == null)
            {
                return null;
            }

            // A start past the end gives null rather than an empty path.
            if (start >= source.Count)
            {
                return null;
            }

            if (start == 0)
            {
                return source.SubPath(count);
            }

            // The count is clamped so that start + count never goes past the end.
            count = Math.Min(count, source.Count - start);

            // The sub-path's root is the output group of everything before start.
            var masterGroup = source.SubPath(start).GetOutputGroup();
            if (masterGroup == null)
            {
                return null;
            }

            var result = new ReferencePath(masterGroup);

            for (int i = 0; i < count; i++)
            {
                if (!result.TryAddCopy(source[i + start]))
                {
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Создает подпуть заданного пути.
        /// </summary>
        /// <param name="source">Путь, из которого необходимо создать подпуть.</param>
        /// <param name="count">Количество копируемых элементов.</param>
        /// <returns>Подпуть заданного пути.</returns>
        public static ReferencePath SubPath(this ReferencePath source, int count)
        {
            if (source == null)
            {
                return null;
            }

            // Here count includes the root, so count 3 copies source items 1 and 2.
            count = Math.Min(count, source.Count);

            var result = new ReferencePath(source.MasterGroup);

            for (int i = 1; i < count; i++)
            {
                if (!result.TryAddCopy(source[i]))
                {
                    // Copying a prefix of a valid path should always succeed, so a failure throws
                    // rather than returning null.
                    throw new InvalidOperationException();
                }
            }

            return result;
        }

        /// <summary>
        /// Обрезает в пути последние пустые группы параметров.
        /// </summary>
        /// <param name="path">Обрезаемый путь.</param>
        /// <returns>Путь без пустых групп параметров на конце.</returns>
        public static ReferencePath TrimEndParameterGroup(this ReferencePath path)
        {
            if (path == null)
            {
                return null;
            }

            // Works on a copy, so the caller's path is left unchanged.
            path = path.Clone();

            // && binds tighter than ||: the Count > 1 guard applies only to the group branch,
            // while parameter steps are removed without that guard.
            while (path.CurrentItem is GroupPathItem gpi &&
                   gpi.Type == PathItemType.ParameterGroup &&
                   !gpi.Group.IsLinkGroup &&
                   !gpi.Group.IsHierarchyTable &&
                   !gpi.Group.IsReference &&
                   !gpi.Group.IsTableOneToMany &&
                   gpi.Group.IsTableOneToOne &&
                   path.Count > 1 ||
                   path.CurrentItem is ParameterPathItem ||
                   path.CurrentItem is ExtendedParameterPathItem ||
                   path.CurrentItem is SystemParametersPathItem)   
            {
                path.RemoveLast();
            }

            return path;
        }

        /// <summary>
        /// Заменяет совпадающие элементы в таком порядке, в котором они встречаются в пути.
        /// </summary>
        /// <param name="path">Путь, в котором элементы необходимо заменить.</param>
        /// <returns>Путь с замененными элементами.</returns>
        public static ReferencePath MergeRepetitiveHierarchy(this ReferencePath path)
        {
            // Folds a pair of adjacent steps into res; true means both steps were consumed, and
            // some pairs cancel out so nothing is added.
            bool TryMerge(PathItem first, PathItem second, ReferencePath res)
            {
                if (second == null)
                {
                    return false;
                }

                if (first is ParentHierarchyLinksPathItem && second is ParentObjectPathItem)
                {
                    return res.AddParentObject(false);
                }
                else if (first is ParentHierarchyLinksPathItem && second is ChildObjectsPathItem)
                {
                    // Going up the hierarchy links and then down to the children cancels out, so
                    // nothing is added.
                    return true;
                }
                else if (first is ChildHierarchyLinksPathItem && second is ParentObjectPathItem)
                {
                    return true;
                }
                else if (first is ChildHierarchyLinksPathItem && second is ChildObjectsPathItem)
                {
                    return res.AddChildObjects(false);
                }
                else if ((first is AllParentObjectsPathItem && second is ParentObjectPathItem) ||
                         (first is ParentObjectPathItem && second is AllParentObjectsPathItem))
                {
                    return res.AddAllParentObjects(false);
                }
                else if ((first is AllChildObjectsPathItem && second is ChildObjectsPathItem) ||
                         (first is ChildObjectsPathItem && second is AllChildObjectsPathItem))
                {
                    return res.AddAllChildObjects(false);
                }
                else if (first is GroupPathItem gpi)
                {
                    // A link or one-to-many group followed by its master object returns to the
                    // start, so both steps are dropped.
                    if (gpi.Group.IsLinkGroup || gpi.Group.IsTableOneToMany)
                    {
                        if (second is MasterObjectPathItem)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            if (path == null)
            {
                return null;
            }

            bool again = true;

            while (again)
            {
                again = false;

                // Fewer than two items means no pair of steps remains to merge.
                if (path.Count < 2)
                {
                    return path;
                }

                var res = new ReferencePath(path.MasterGroup);

                for (int i = 1; i < path.Count; i++)
                {
                    var first = path[i];
                    PathItem second = null;
                    if (i + 1 < path.Count)
                    {
                        second = path[i + 1];
                    }

                    if (TryMerge(first, second, res))
                    {
                        // Вторая операция также обработалась
                        i++;
                        // A merge may create new adjacent pairs, so the whole path is scanned
                        // again until a pass makes no change.
                        again = true;
                    }
                    else
                    {
                        if (!res.TryAddCopy(first))
                        {
                            throw new InvalidOperationException();
                        }
                    }

                }

                path = res;
            }

            return path;
        }

        /// <summary>
        /// Проверяет, является ли путь путем между ячейками вариантной одномерной связи/таблицы.
        /// </summary>
        /// <param name="path">Проверяемый путь.</param>
        /// <returns><see langword="true"/>, если путь является таковым, иначе, <see langword="false"/>.</returns>
        public static bool IsHierarchyOneToMany(this ReferencePath path)
        {
            if (path == null)
            {
                return false;
            }

            // Первую часть пути необходимо пропустить, поэтому используем эту переменную
            bool canSkip = true;

            foreach (var item in path)
            {
                // Первый объект пути необходимо пропустить, так как он не содержит информации о таблице
                if (canSkip)
                {
                    // В случае, если корневым объектом публикации является таблица, то он также не содержит информации о типе таблиц
                    if (item.Type == PathItemType.ParentObjectsTable || item.Type == PathItemType.ChildObjectsTable ||
                        (item is GroupPathItem gpi && gpi.Group.IsHierarchyTable))
                    {
                        canSkip = false;
                    }

                    continue;
                }

                if (item.IsOneToMany())
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}

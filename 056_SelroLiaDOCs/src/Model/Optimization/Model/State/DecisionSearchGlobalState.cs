/*
 * Searches for a schedule of works by growing a decision tree. In the tree, a node picks which
 * work to place next and, when that work has several candidate times, a level below picks its
 * start time. CheckOneTreePathNotRecursive walks one path from the root. On the way it expands
 * nodes on demand and applies each choice to the shared run state. At a terminal leaf it scores
 * the schedule and carries the best score back up the path. AcceptMaxValuePath replays the
 * best-scored path and writes its start times into the works. Candidate start times come from
 * intersecting interval restrictions built from placed neighbours, resource capacity, link groups
 * and work calendars, held in the nested PossibleStartPlaces type. Both walks reset the run state
 * first, so each starts from an empty placement.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Common;
using SelroLia.DOCs.Model.Optimization.Model.DecisionTree;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.Validation;

namespace SelroLia.DOCs.Model.Optimization.Model.State
{
    #region Non-public classes

#pragma warning disable SA1600 // Elements should be documented
    /// <summary>
    /// Holds the decision tree, the run state that is mutated while a path is walked, and the
    /// totals of folders and groups that a finished schedule must have placed. Parameters supplies
    /// the scoring target, the work priority and the weights used across the search.
    /// </summary>
    internal sealed class DecisionSearchGlobalState<T>
    {
        public readonly DecisionSearchParameters<T> Parameters;
        public readonly DecisionSearchOneRunState RunState;
        public readonly Random Random;
        /// <summary>
        /// Node data lives in parallel arrays indexed by node number (Type, Childs, MaxValue,
        /// VisitedCount, SelectedWork, SelectedStartTime); this code appends nodes in ranges and
        /// never removes them.
        /// </summary>
        public readonly DecisionSearchTreeNodeStorage AllNodes = new DecisionSearchTreeNodeStorage();
        /// <summary>
        /// Every work taking part in the search; filters below use it to ignore links to works
        /// outside the search.
        /// </summary>
        public readonly HashSet<Work> AllWorks;
        /// <summary>
        /// Must hold an entry for every work in AllWorks, because the lookups here use the indexer
        /// and would throw on a missing key.
        /// </summary>
        public readonly Dictionary<Work, HierarchyWorkLinkGroupInfo> WorkLinkGroups;

        /// <summary>
        /// The four totals are distinct counts over the works' groups, computed once and compared
        /// with the placed sets in ValidateLeafState.
        /// </summary>
        private readonly int _totalFoldersCount;
        private readonly int _totalSoftGroupCount;
        private readonly int _totalHardGroupCount;
        private readonly int _totalSsHardGroupCount;

        public DecisionSearchGlobalState(
            DecisionSearchOneRunState runState,
            Random random,
            DecisionSearchParameters<T> parameters,
            Dictionary<Work, HierarchyWorkLinkGroupInfo> workLinkGroups)
        {
            this.RunState = runState;
            this.Random = random;
            this.Parameters = parameters;

            // Taken from the run state as it is passed in, before any Reset, so its three sets
            // must already cover every work of the search.
            this.AllWorks = this.RunState.PassiveWorks.Concat(this.RunState.ActiveWorks).Concat(this.RunState.PlacedWorks).ToHashSet();
            this.WorkLinkGroups = workLinkGroups;
            // Distinct counting example: two works sharing folder F and a third work in folder G
            // give a total of 2.
            this._totalFoldersCount = this.AllWorks
                .Select(x => this.WorkLinkGroups[x])
                .SelectMany(x => x.Folders)
                .Distinct()
                .Count();
            this._totalSoftGroupCount = this.AllWorks
                .Select(x => this.WorkLinkGroups[x])
                .SelectMany(x => x.Groups)
                .Distinct()
                .Count();
            // Hard groups are counted through the distinct soft groups, and SS groups below
            // through the distinct hard groups; each level is de-duplicated before the next one is
            // flattened.
            this._totalHardGroupCount = this.AllWorks
                .Select(x => this.WorkLinkGroups[x])
                .SelectMany(x => x.Groups)
                .Distinct()
                .SelectMany(x => x.HardWorkGroups)
                .Distinct()
                .Count();
            this._totalSsHardGroupCount = this.AllWorks
                .Select(x => this.WorkLinkGroups[x])
                .SelectMany(x => x.Groups)
                .Distinct()
                .SelectMany(x => x.HardWorkGroups)
                .Distinct()
                .SelectMany(x => x.StartToStartWorkGroups)
                .Distinct()
                .Count();
        }

        /// <summary>
        /// Returns a lazy sequence, so Reset and the walk run only once the caller starts
        /// enumerating. Start times are written into the works as the enumeration advances, so a
        /// partly enumerated result updates only the first works.
        /// </summary>
        public IEnumerable<Work> AcceptMaxValuePath()
        {
            this.RunState.Reset();

            int currentNodeIndex = this.AllNodes.RootNodeIndex;
            // The root's MaxValue stays 0 until some descent has reached a scored leaf.
            if (this.AllNodes.MaxValue[currentNodeIndex] == 0)
            {
                //Дерево выродилось в лист - также выродилось в лист дерево на предыдущей итерации.
                yield break;
            }

            // At each level the replay takes the non-failed scored child with the highest MaxValue and
            // writes its start time into the work. The caller receives the works in placement
            // order.
            while (this.AllNodes.Type[currentNodeIndex] != DecisionSearchTreeNodeType.Completed)
            {
                // Children with MaxValue 0 have no scored leaf below them and are skipped. MaxItem
                // returns -1 when no child qualifies, which ends the replay early.
                int nodeIndex = this.AllNodes.Childs[currentNodeIndex]
                    .Where(x => this.AllNodes.Type[x] != DecisionSearchTreeNodeType.Failed && this.AllNodes.MaxValue[x] != 0)
                    .MaxItem(i => this.AllNodes.MaxValue[i], -1);
                if (nodeIndex == -1)
                {
                    yield break;
                }

                currentNodeIndex = nodeIndex;
                Work work = this.AllNodes.SelectedWork[nodeIndex];
                DateTime? startTimeForWork = this.AllNodes.SelectedStartTime[nodeIndex];
                // A work-choice node whose work had several candidate times carries no time
                // itself, so it yields nothing; the time comes from the child below it.
                if (work != null && startTimeForWork != null)
                {
                    work.StartTime = startTimeForWork.Value;
                    yield return work;
                }
            }
        }

        /// <summary>
        /// Performs one search iteration and returns the type of the node where the descent
        /// stopped: Completed for a scored schedule, Failed when no way forward remained. Visited
        /// nodes are pushed on RunState.NodeStack during the descent. They are then popped in
        /// reverse so BackProp sees each parent together with the child just processed, which
        /// carries the leaf's score upward one level at a time.
        /// </summary>
        public DecisionSearchTreeNodeType CheckOneTreePathNotRecursive()
        {
            this.RunState.Reset();

            int currentNodeIndex = this.AllNodes.RootNodeIndex;
            while (currentNodeIndex >= 0)
            {
                // The node is pushed before GetNextNode runs, so the terminal or failed node ends
                // up on top of the stack and is popped first as lastNode.
                this.RunState.NodeStack.Push(currentNodeIndex);
                currentNodeIndex = this.GetNextNode(currentNodeIndex);
            }

            int lastNode = this.RunState.NodeStack.Pop();
            DecisionSearchTreeNodeType leafNode = this.AllNodes.Type[lastNode];
            // The leaf itself gets no BackProp call. UpdateLeafNode has already set its count and
            // score, or it stays as it was when it failed.
            while (this.RunState.NodeStack.Count > 0)
            {
                int parent = this.RunState.NodeStack.Pop();
                this.BackProp(parent, lastNode);
                lastNode = parent;
            }

            return leafNode;
        }

        /// <summary>
        /// Expands the node if needed, applies its choice to the run state and picks the child to
        /// descend into; it returns -1 when the walk must stop here. The order matters. Time
        /// expansion may first turn a NotFull node into a None node with a fixed time. UpdateState
        /// then applies that time, and only afterwards can TryExpandNodeByWork build the next work
        /// choices from the updated state.
        /// </summary>
        private int GetNextNode(int currentNodeIndex)
        {
            this.TryUpdateExpandNodeByTime(currentNodeIndex);
            // A work-choice node with several candidate times has no time yet, so its placement is
            // deferred to the time child chosen below it.
            if (this.AllNodes.SelectedWork[currentNodeIndex] != null && this.AllNodes.SelectedStartTime[currentNodeIndex] != null)
            {
                this.UpdateState(currentNodeIndex);
                //Terminal
                if (this.RunState.ActiveWorks.Count == 0 && this.RunState.PassiveWorks.Count == 0)
                {
                    this.UpdateLeafNode(currentNodeIndex);
                    return -1;
                }
            }

            this.TryExpandNodeByWork(currentNodeIndex);
            if (this.AllNodes.Type[currentNodeIndex] == DecisionSearchTreeNodeType.Failed)
            {
                return -1;
            }

            // Children of a finalized type are excluded, so finished or failed branches are not
            // entered again.
            int[] children = this.AllNodes.Childs[currentNodeIndex]
                .Where(x => !this.AllNodes.Type[x].IsFinalizedNodeType())
                .ToArray();
            // An unvisited child is taken first, in child order, before the priority formula is
            // used. The cast to int? lets FirstOrDefault report "none" as null instead of the
            // valid index 0.
            int? newNode = children
                .Cast<int?>()
                .FirstOrDefault(x => this.AllNodes.VisitedCount[x.Value] == 0);
            newNode ??= children
                .MaxItem(
                    x =>
                        {
                            // UCT-style priority: best score scaled by TargetWeigth, plus an
                            // exploration term scaled by ExplorationWeigth, plus noise from [0, 1)
                            // scaled by NoiseWeigth. Example: a parent visited 10 times and a
                            // child visited 2 times give sqrt(2 × ln 10 / 2) ≈ 1.517 before
                            // weighting. Every remaining child has a nonzero count here, since
                            // unvisited children were taken above.
                            double priority = this.Parameters.UserParameters.TargetWeigth * (double)this.AllNodes.MaxValue[x]
                                              + this.Parameters.UserParameters.ExplorationWeigth * Math.Sqrt((2 * Math.Log(this.AllNodes.VisitedCount[currentNodeIndex])) / this.AllNodes.VisitedCount[x])
                                              + this.Parameters.UserParameters.NoiseWeigth * this.Random.NextDouble();
                            return priority;
                        },
                    -1);
            // No selectable child means an empty child range or only finalized children. The node
            // is marked Failed so BackProp can pass the failure upward, and -1 is returned as it
            // is.
            if (newNode == -1)
            {
                this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.Failed;
            }

            return newNode.Value;
        }

        /// <summary>
        /// Scores the finished schedule with Parameters.Target, which reads this state, and marks
        /// the node as a Completed leaf visited once. It then checks that the schedule is complete
        /// and consistent, throwing if not.
        /// </summary>
        private void UpdateLeafNode(int currentNodeIndex)
        {
            decimal rank = this.Parameters.Target(this);
            this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.Completed;
            this.AllNodes.MaxValue[currentNodeIndex] = rank;
            this.AllNodes.VisitedCount[currentNodeIndex] = 1;

            this.ValidateLeafState();
        }

        /// <summary>
        /// Compares the run state with the constructor's totals. Nothing may remain passive, active
        /// or in placing, and the placed counts of works, folders, soft, hard and SS groups must
        /// equal the totals. Any mismatch throws a plain Exception.
        /// </summary>
        private void ValidateLeafState()
        {
            this.ValidatePlacedWorks();
            if (this.RunState.PassiveWorks.Count != 0 || this.RunState.ActiveWorks.Count != 0 || this.RunState.PlacedWorks.Count != this.AllWorks.Count)
            {
                throw new Exception();
            }

            if (this.RunState.FoldersInPlacing.Count != 0 || this.RunState.PlacedFolders.Count != this._totalFoldersCount)
            {
                throw new Exception();
            }

            if (this.RunState.HardGroupsInPlacing.Count != 0 || this.RunState.SsHardGroupsInPlacing.Count != 0 || this.RunState.SoftGroupsInPlacing.Count != 0
                || this.RunState.PlacedSoftGroups.Count != this._totalSoftGroupCount || this.RunState.PlacedHardGroups.Count != this._totalHardGroupCount
                || this.RunState.PlacedSsHardGroups.Count != this._totalSsHardGroupCount)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Throws if any resource's recorded usage exceeds its MaxUsage anywhere in its span, then
        /// passes the placed works to DecisionSearchValidator. It runs after every placement and
        /// again at the leaf.
        /// </summary>
        private void ValidatePlacedWorks()
        {
            foreach (KeyValuePair<Resource, ResourceUsageIntervalSet> ru in this.RunState.ResourcesUsageIntervals)
            {
                if (ru.Value.GetIntervals(ru.Value.Start, ru.Value.End).Any(x => x.Usage > ru.Key.MaxUsage))
                {
                    throw new Exception();
                }
            }

            DecisionSearchValidator.ValidatePlacedWorks(this.RunState.PlacedWorks, false);
        }

        /// <summary>
        /// Applies one (work, start time) choice to the run state. The work becomes placed,
        /// successors and enclosing folders whose prerequisites are now met become active, the
        /// group bookkeeping is updated and the work's resource usage is recorded.
        /// </summary>
        private void UpdateState(int currentNodeIndex)
        {
            Work work = this.AllNodes.SelectedWork[currentNodeIndex];
            work.StartTime = this.AllNodes.SelectedStartTime[currentNodeIndex].Value;
            // GetPossibleWorksByGroups reads the top of WorkStack to keep the next choice inside
            // the same link group.
            this.RunState.WorkStack.Push(work);
            this.RunState.ActiveWorks.Remove(work);
            this.RunState.PlacedWorks.Add(work);
            // A passive child becomes active only when every parent linked to it within AllWorks
            // is placed; parents outside the search are ignored. Example: C has parents A and B.
            // Placing A leaves C passive, and placing B then activates it.
            List<Work> newActive = work.Get().Child().Flat().LinkedWorks()
                .Where(x => this.RunState.PassiveWorks.Contains(x))
                .Where(x => x.Get().Parent().Flat().LinkedWorks().Where(y => this.AllWorks.Contains(y)).All(y => this.RunState.PlacedWorks.Contains(y)))
                .ToList();

            if (work.IsFolder)
            {
                this.RunState.FoldersInPlacing.Remove(work);
                this.RunState.PlacedFolders.Add(work);
            }

            // For each enclosing folder in the search, tracks the set of its linked works not yet
            // placed, created on the first touch. Example: folder F over A and B. Placing A leaves
            // {B}; placing B empties the set, so F becomes active. Placing a work whose folder is
            // already placed throws.
            foreach (Work folder in this.WorkLinkGroups[work].GetFoldersForWork(work).Where(x => this.AllWorks.Contains(x)).ToArray())
            {
                if (this.RunState.PlacedFolders.Contains(folder))
                {
                    throw new Exception();
                }

                HashSet<Work> linkedWorks = this.RunState.FoldersInPlacing.GetDictValueOrDefault(folder);
                if (linkedWorks == null)
                {
                    linkedWorks = folder.Get().Child().Hierarchy().LinkedWorks().Where(x => this.AllWorks.Contains(x)).ToHashSet();
                    this.RunState.FoldersInPlacing.Add(folder, linkedWorks);
                }

                linkedWorks.Remove(work);
                if (linkedWorks.Count == 0)
                {
                    newActive.Add(folder);
                }
            }

            newActive.ForEach(x => this.RunState.PassiveWorks.Remove(x));
            newActive.ForEach(x => this.RunState.ActiveWorks.Add(x));
            this.RunState.UpdateGroupsInPlacing(work, this.WorkLinkGroups);

            // Records the work's usage in the shared per-resource interval sets, which the
            // resource filters and ValidatePlacedWorks read. Every resource used needs an entry in
            // ResourcesUsageIntervals, because the indexer is used.
            work.ResourceUsages.ForEach(x => this.RunState.ResourcesUsageIntervals[x.Resource].AddRange(ResourceUsageInterval.CreateFromResourceUsage(x).ToArray()));
            this.ValidatePlacedWorks();
        }

        /// <summary>
        /// Updates one ancestor after a descent: its status from its children, its visit count, and
        /// its best score taken from the child just processed.
        /// </summary>
        private void BackProp(int currentNodeIndex, int leafIndex)
        {
            // A parent with only Failed children fails. A parent whose children are all finalized,
            // with at least one not Failed, becomes Explored; only scored leaves are Completed, and
            // AcceptMaxValuePath replays down to one of them.
            if (this.AllNodes.Childs[currentNodeIndex].All(x => this.AllNodes.Type[x] == DecisionSearchTreeNodeType.Failed))
            {
                this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.Failed;
            }
            else if (this.AllNodes.Childs[currentNodeIndex].All(x => this.AllNodes.Type[x].IsFinalizedNodeType()))
            {
                this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.Explored;
            }

            this.AllNodes.VisitedCount[currentNodeIndex]++;
            // MaxValue holds the best leaf score below the node, not an average. Both the replay
            // and the priority formula compare nodes by this maximum. Zero marks "no scored leaf
            // yet" (the targets are negated durations), so it never wins over a score.
            decimal leafValue = this.AllNodes.MaxValue[leafIndex];
            if (leafValue != 0)
            {
                decimal currentValue = this.AllNodes.MaxValue[currentNodeIndex];
                // Example: a parent at 0 receives a child score of -120 and becomes -120. A later
                // child score of -100 gives Math.Max(-120, -100) = -100.
                this.AllNodes.MaxValue[currentNodeIndex] = currentValue == 0 ? leafValue : Math.Max(currentValue, leafValue);
            }
        }

        /// <summary>
        /// Turns a NotFull work-choice node into time choices. With one candidate time, the time is
        /// stored on the node itself and the node becomes None, saving a tree level. With several,
        /// one child is appended per time and the node becomes NotCompleted.
        /// </summary>
        private void TryUpdateExpandNodeByTime(int currentNodeIndex)
        {
            if (this.AllNodes.Type[currentNodeIndex] != DecisionSearchTreeNodeType.NotFull)
            {
                return;
            }

            Work work = this.AllNodes.SelectedWork[currentNodeIndex];
            // NotFull nodes are created with a work by TryExpandNodeByWork; with a null work there
            // is nothing to time, so the node fails.
            if (work == null)
            {
                this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.Failed;
                return;
            }

            // Candidate times are computed against the run state at this point of the descent,
            // with the ancestors' placements already applied.
            DateTime[] possibleStartTimes = this.GetPossibleStartTimes(work).ToArray();
            if (possibleStartTimes.Length == 0)
            {
                this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.Failed;
                return;
            }

            if (possibleStartTimes.Length == 1)
            {
                this.AllNodes.SelectedStartTime[currentNodeIndex] = possibleStartTimes[0];
                this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.None;
                return;
            }

            IEnumerable<DecisionSearchTreeNodeCreationInfo> newNodes = possibleStartTimes
                .Select(y => new DecisionSearchTreeNodeCreationInfo
                {
                    SelectedWork = work,
                    SelectedStartTime = y
                });
            IndexRange nodes = this.AllNodes.AddRange(newNodes);
            this.AllNodes.Childs[currentNodeIndex] = nodes;
            this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.NotCompleted;
        }

        /// <summary>
        /// Builds the next work choices for a None node whose placement has been applied, or for
        /// the root, which has no work. A node with a work but no time is left alone, since it
        /// waits for a time child. Each candidate becomes a NotFull child carrying its work, and
        /// its times are found when that child is first entered.
        /// </summary>
        private void TryExpandNodeByWork(int currentNodeIndex)
        {
            if (this.AllNodes.Type[currentNodeIndex] != DecisionSearchTreeNodeType.None)
            {
                return;
            }

            if (this.AllNodes.SelectedWork[currentNodeIndex] != null && this.AllNodes.SelectedStartTime[currentNodeIndex] == null)
            {
                return;
            }

            Work[] possibleWorks = this.GetPossibleWorks().ToArray();
            // No candidate while works remain is a dead end, so the node fails. With no candidates
            // and nothing left, an empty child range is stored, and GetNextNode then fails the
            // node because it has no child to pick.
            if (possibleWorks.Length == 0 && (this.RunState.ActiveWorks.Count > 0 || this.RunState.PassiveWorks.Count > 0))
            {
                this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.Failed;
                return;
            }

            IndexRange nodes = this.AllNodes.AddRange(possibleWorks.Select(x => new DecisionSearchTreeNodeCreationInfo
            {
                SelectedWork = x,
                Type = DecisionSearchTreeNodeType.NotFull
            }));
            this.AllNodes.Type[currentNodeIndex] = DecisionSearchTreeNodeType.NotCompleted;
            this.AllNodes.Childs[currentNodeIndex] = nodes;
        }

        /// <summary>
        /// Narrows the active works to the candidates for the next choice. The first two rules each
        /// return a single work, so the tree does not branch on folders or on empty works without
        /// hard links.
        /// </summary>
        private IEnumerable<Work> GetPossibleWorks()
        {
            //Смотрим подряд папки - т.к. папки ограничены временем.
            List<Work> possibleWorks = this.RunState.ActiveWorks.ToList();
            Work folder = possibleWorks.FirstOrDefault(x => x.IsFolder);
            if (folder != null)
            {
                return new[]
                {
                    folder
                };
            }

            //Пробуем поставить работы без ресурсных ограничений, сразу - т.к. они легко считаются.
            Work emptyWork = possibleWorks.FirstOrDefault(x => x.IsEmpty && !x.Get().Flat().Hard().Links().Any());
            if (emptyWork != null)
            {
                return new[]
                {
                    emptyWork
                };
            }

            //Отфильтровываем по доступности ресурсов, т.к. это легко.
            Dictionary<Resource, decimal> placingFoldersRu =
                this.RunState.FoldersInPlacing.Keys
                    .SelectMany(x => x.ResourceUsages)
                    .GroupBy(x => x.Resource)
                    .Select(x => new
                    {
                        FreeUsage = x.Key.MaxUsage - x.Sum(y => y.Usage),
                        Ru = x.Key
                    })
                    .ToDictionary(x => x.Ru, x => x.FreeUsage);

            // Free capacity per resource is MaxUsage minus the usage of the folders still in
            // placing; a resource used by no such folder defaults to its full MaxUsage. Example:
            // MaxUsage 10 and two placing folders using 4 and 3 leave 3 free, so a work needing 5
            // is dropped.
            possibleWorks.RemoveAll(x => x.ResourceUsages.Any(y => y.Usage > placingFoldersRu.GetDictValueOrDefault(y.Resource, y.Resource.MaxUsage)));
            // The remaining candidates are ordered by WorkPriorityGetter, highest first, and cut
            // to MaxWorkCountInOneNode, which bounds the branching of one node.
            possibleWorks = this.GetPossibleWorksByGroups(possibleWorks);

            // Создаем новые узлы на выбор - те же вершины, но без расписания
            return possibleWorks.OrderByDescending(x => this.Parameters.WorkPriorityGetter(x, this)).Take(this.Parameters.UserParameters.MaxWorkCountInOneNode);
        }

        /// <summary>
        /// Keeps the search inside the link group of the last placed work while that group is
        /// unfinished, and otherwise falls back to the general group filter. If no candidate lies
        /// in an unfinished soft group whose hard group is also unfinished, the filter receives an
        /// empty list and no candidates come back, which fails the node.
        /// </summary>
        private List<Work> GetPossibleWorksByGroups(List<Work> possibleWorks)
        {
            if (this.RunState.WorkStack.Count == 0)
            {
                return this.FilterPossibleWorksByGroups(possibleWorks);
            }

            Work lastPlacedWork = this.RunState.WorkStack.Peek();
            SoftWorkLinkGroupInfo softGroup = this.WorkLinkGroups[lastPlacedWork].GetGroup(lastPlacedWork);
            if (this.RunState.PlacedSoftGroups.Contains(softGroup))
            {
                return this.FilterPossibleWorksByGroups(possibleWorks);
            }

            // Roots of the soft group are preferred; other members are considered only when no
            // root is a candidate.
            List<Work> worksInSoft = possibleWorks.Where(x => softGroup.Roots.Contains(x)).ToList();
            if (worksInSoft.Count == 0)
            {
                worksInSoft = possibleWorks.Where(x => softGroup.Contains(x)).ToList();
            }

            HardWorkLinkGroupInfo hardGroup = softGroup.GetGroup(lastPlacedWork);
            if (this.RunState.PlacedHardGroups.Contains(hardGroup))
            {
                return this.FilterPossibleWorksByGroups(possibleWorks);
            }

            List<Work> worksInHard = worksInSoft.Where(x => hardGroup.Contains(x)).ToList();
            if (worksInHard.Count == 0)
            {
                return this.FilterPossibleWorksByGroups(worksInSoft);
            }

            // When candidates exist in the unfinished hard group of the last work, only the first
            // one is offered, so the tree does not branch on the work order inside a hard group.
            return worksInHard.Take(1).ToList();
        }

        /// <summary>
        /// Within each soft group that has more than one candidate, non-root candidates are removed
        /// when at least one root is a candidate. Example: A (root), B and C of one group plus D
        /// alone in another leave A and D. The list passed in is changed and returned.
        /// </summary>
        private List<Work> FilterPossibleWorksByGroups(List<Work> possibleWorks)
        {
            Dictionary<SoftWorkLinkGroupInfo, Work[]> worksBySoftGroup = possibleWorks
                .Select(x => new
                {
                    x,
                    group = this.WorkLinkGroups[x].GetGroup(x)
                })
                .GroupBy(x => x.group)
                .ToDictionary(x => x.Key, x => x.Select(y => y.x).ToArray());
            SoftWorkLinkGroupInfo[] softGroups = worksBySoftGroup.Keys.ToArray();
            for (int i = 0; i < softGroups.Length; i++)
            {
                SoftWorkLinkGroupInfo group = softGroups[i];
                Work[] worksInGroup = worksBySoftGroup[group];
                if (worksInGroup.Length == 1)
                {
                    continue;
                }

                HashSet<Work> roots = worksInGroup.Where(x => group.Roots.Contains(x)).ToHashSet();
                if (roots.Count > 0)
                {
                    worksInGroup.Except(roots).ForEach(x => possibleWorks.Remove(x));
                }
            }

            return possibleWorks;
        }

        /// <summary>
        /// Lazily lists candidate start times for a work. A folder keeps its current StartTime, and
        /// a work of a hard group already in placing takes the time stored for it. Otherwise
        /// restrictions are built per unplaced start-to-start group of the soft group and merged
        /// per hard group. They are then carried along soft links between hard groups, mapped onto
        /// the work and intersected.
        /// </summary>
        private IEnumerable<DateTime> GetPossibleStartTimes(Work workToPlace)
        {
            if (workToPlace.IsFolder)
            {
                yield return workToPlace.StartTime;
                yield break;
            }

            DateTime minTime = DateTime.MinValue;
            DateTime maxTime = DateTime.MaxValue;
            List<PossibleStartPlaces> constrainIntervals = new List<PossibleStartPlaces>();
            SoftWorkLinkGroupInfo workLinkGroup = this.WorkLinkGroups[workToPlace].GetGroup(workToPlace);
            HardWorkLinkGroupInfo hardGroup = workLinkGroup.GetGroup(workToPlace);
            HardStartToStartWorkLinkGroupInfo ssGroup = workLinkGroup.GetSsHardGroup(workToPlace);

            Dictionary<Work, DateTime> placingStartTimes = this.RunState.HardGroupsInPlacing.GetDictValueOrDefault(hardGroup);
            if (placingStartTimes != null)
            {
                yield return placingStartTimes[workToPlace];
                yield break;
            }

            // The SS groups considered are those of hard groups in the soft group that are neither
            // placed nor in placing, plus the work's own. SS groups already in placing or placed
            // are then removed.
            HardStartToStartWorkLinkGroupInfo[] notPlacedSsGroups = workLinkGroup.HardWorkGroups
                .Where(x => !this.RunState.PlacedHardGroups.Contains(x) && !this.RunState.HardGroupsInPlacing.ContainsKey(x))
                .SelectMany(x => x.StartToStartWorkGroups)
                .Concat(ssGroup)
                .Distinct()
                .Where(x => !this.RunState.SsHardGroupsInPlacing.ContainsKey(x) && !this.RunState.PlacedSsHardGroups.Contains(x))
                .ToArray();

            Dictionary<HardWorkLinkGroupInfo, (HardStartToStartWorkLinkGroupInfo FirstSs, PossibleStartPlaces Restriction, List<PossibleStartPlaces> Restrictions)> hardGroupRestrictions =
                new Dictionary<HardWorkLinkGroupInfo, (HardStartToStartWorkLinkGroupInfo FirstSs, PossibleStartPlaces Restriction, List<PossibleStartPlaces> Restrictions)>();
            foreach (HardStartToStartWorkLinkGroupInfo notPlacedSsGroup in notPlacedSsGroups)
            {
                PossibleStartPlaces restriction = this.GetStartRestrictionForNotPlacedSsHardGroup(notPlacedSsGroup);
                HardWorkLinkGroupInfo ssHardGroup = workLinkGroup.GetGroup(notPlacedSsGroup.First);
                // Each hard group gets one anchor SS group, FirstSs, fixed on first sight. The
                // anchor is the first SS group whose first work's name lacks the "TW" literal, or
                // else simply the first. All restrictions of that hard group are expressed for the
                // anchor's first work.
                HardStartToStartWorkLinkGroupInfo firstSs = hardGroupRestrictions.GetDictValueOrDefault(ssHardGroup).FirstSs
                    ?? ssHardGroup.StartToStartWorkGroups.FirstOrDefault(x => !x.First.Name.Contains("TW"))
                    ?? ssHardGroup.StartToStartWorkGroups.First();
                restriction = this.AdjustRestrictionForInterGroupShifts(firstSs.First, notPlacedSsGroup, workLinkGroup, restriction);
                hardGroupRestrictions.GetOrAdd(ssHardGroup, () => (firstSs, null, new List<PossibleStartPlaces>())).Restrictions.Add(restriction);
            }

            // Each hard group's own restriction becomes the intersection of its SS-group
            // restrictions. Its list is replaced by an empty one that collects the restrictions
            // arriving from linked hard groups.
            hardGroupRestrictions = hardGroupRestrictions.ToDictionary(
                x => x.Key,
                x => (x.Value.FirstSs, PossibleStartPlaces.Intersection(x.Value.Restrictions, this.Parameters.InternalParameters), new List<PossibleStartPlaces>()));

            Queue<(HardWorkLinkGroupInfo From, HardWorkLinkGroupInfo To, (HardWorkLinkGroupInfo, HardWorkLinkGroupInfo)[] Path, PossibleStartPlaces Restrictions)> queue =
                new Queue<(HardWorkLinkGroupInfo From, HardWorkLinkGroupInfo To, (HardWorkLinkGroupInfo, HardWorkLinkGroupInfo)[] Path, PossibleStartPlaces Restrictions)>();
            // Seeds a breadth-first propagation with one item per soft link from each hard group
            // to a linked hard group, carrying the source's own restriction.
            hardGroupRestrictions
                .SelectMany(x => workLinkGroup.GetSoftLinkedGroups(x.Key).Select(y => (x.Key, y, Array.Empty<(HardWorkLinkGroupInfo, HardWorkLinkGroupInfo)>(), x.Value.Restriction)))
                .ForEach(queue.Enqueue);

            while (queue.Count > 0)
            {
                (HardWorkLinkGroupInfo fromGroup, HardWorkLinkGroupInfo toGroup, (HardWorkLinkGroupInfo, HardWorkLinkGroupInfo)[] path, PossibleStartPlaces restrictions) = queue.Dequeue();
                // The path holds the undirected edges already crossed, so no edge is taken twice
                // in one chain and cycles end. Groups already placed or in placing are not
                // propagated through.
                if (path.Any(x => (x.Item1 == fromGroup && x.Item2 == toGroup) || (x.Item1 == toGroup && x.Item2 == fromGroup))
                    || this.RunState.PlacedHardGroups.Contains(fromGroup) || this.RunState.HardGroupsInPlacing.ContainsKey(fromGroup)
                    || this.RunState.PlacedHardGroups.Contains(toGroup) || this.RunState.HardGroupsInPlacing.ContainsKey(toGroup))
                {
                    continue;
                }

                // The restriction is moved from the source anchor to the target anchor's first
                // work, stored there and passed on. In a chain A→B→C, B stores A's restriction
                // mapped once, and C stores it mapped again.
                restrictions = this.AdjustRestrictionForInterGroupShifts(hardGroupRestrictions[toGroup].FirstSs.First, hardGroupRestrictions[fromGroup].FirstSs, workLinkGroup, restrictions);
                hardGroupRestrictions[toGroup].Restrictions.Add(restrictions);
                workLinkGroup.GetSoftLinkedGroups(toGroup).ForEach(x => queue.Enqueue((toGroup, x, path.Concat((fromGroup, toGroup)).ToArray(), restrictions)));
            }

            (HardStartToStartWorkLinkGroupInfo ssFirst, PossibleStartPlaces ownRestriction, List<PossibleStartPlaces> linkedRestrictions) = hardGroupRestrictions[hardGroup];
            // The own and propagated restrictions of the work's hard group are moved from the
            // anchor onto the work. An empty one ends the enumeration with no times, which fails
            // the node in TryUpdateExpandNodeByTime.
            foreach (PossibleStartPlaces restriction in linkedRestrictions.Concat(ownRestriction))
            {
                PossibleStartPlaces adjustedRestriction = this.AdjustRestrictionForInterGroupShifts(workToPlace, ssFirst, workLinkGroup, restriction);
                if (!this.TryAddConstrainIntervals(constrainIntervals, adjustedRestriction, ref minTime, ref maxTime))
                {
                    yield break;
                }
            }

            PossibleStartPlaces intersection = PossibleStartPlaces.Intersection(constrainIntervals, this.Parameters.InternalParameters);
            // An interval open on both ends would place no bound at all, and it throws instead of
            // offering unbounded times.
            if (intersection.Intervals.Any(x => x.IsStartInfinite && x.IsEndInfinite))
            {
                throw new Exception();
            }

            // GetStartTimes offers at most one time per interval of the intersection.
            foreach (DateTime startTime in intersection.GetStartTimes())
            {
                yield return startTime;
            }
        }

        /// <summary>
        /// Moves a restriction across one hard end-to-start link between two SS groups.
        /// Restrictions are held as start times of a group's first work. The source offset of the
        /// link's work turns them into that work's times, the master's start and end conversions
        /// with MinDelay carry them across the link, and the target offset turns them back into the
        /// target first work's times. The direction depends on which side holds the master, and a
        /// link joining the groups neither way throws. The name labels the mapped calendar.
        /// </summary>
        private static PossibleStartPlaces MapRestrictionsByHardEsLink(PossibleStartPlaces restrictions, HardStartToStartWorkLinkGroupInfo sourceGroup, HardStartToStartWorkLinkGroupInfo targetGroup, WorkLink link)
        {
            string name = nameof(MapRestrictionsByHardEsLink) + $"({sourceGroup.First.Name}=>{link}=>{targetGroup.First.Name})";
            if (sourceGroup.Contains(link.SlaveWork) && targetGroup.Contains(link.MasterWork))
            {
                return restrictions
                    .Shift(sourceGroup.GetOffset(link.SlaveWork) - link.MinDelay.Value)
                    .Map(
                        name,
                        x => link.MasterWork.GetStartTime(x, WorkTimeRoundMode.Past),
                        x => link.MasterWork.GetStartTime(x, WorkTimeRoundMode.Future),
                        x => link.MasterWork.GetEndTime(x, WorkTimeRoundMode.Past),
                        x => link.MasterWork.GetEndTime(x, WorkTimeRoundMode.Future))
                    .Shift(-targetGroup.GetOffset(link.MasterWork));
            }

            if (sourceGroup.Contains(link.MasterWork) && targetGroup.Contains(link.SlaveWork))
            {
                return restrictions
                    .Shift(sourceGroup.GetOffset(link.MasterWork))
                    .Map(
                        name,
                        x => link.MasterWork.GetEndTime(x, WorkTimeRoundMode.Future),
                        x => link.MasterWork.GetEndTime(x, WorkTimeRoundMode.Past),
                        x => link.MasterWork.GetStartTime(x, WorkTimeRoundMode.Past),
                        x => link.MasterWork.GetStartTime(x, WorkTimeRoundMode.Future))
                    .Shift(link.MinDelay.Value)
                    .Shift(-targetGroup.GetOffset(link.SlaveWork));
            }

            throw new Exception();
        }

        /// <summary>
        /// Breadth-first search over the hard group's EsLinkMap in both directions. It starts at
        /// the target and stops once the source is reached, and cameFrom then leads back from the
        /// source to the target. The links are returned in order from source to target, each looked
        /// up in either orientation. A source equal to the target yields a one-element chain and
        /// throws.
        /// </summary>
        private static List<WorkLink> GetEsHardLinkChain(HardStartToStartWorkLinkGroupInfo sourceGroup, HardStartToStartWorkLinkGroupInfo targetGroup, HardWorkLinkGroupInfo hardGroup)
        {
            TwoDirectionLinkMap<HardStartToStartWorkLinkGroupInfo, HardStartToStartWorkLinkGroupInfo, WorkLink> linkMap = hardGroup.EsLinkMap;
            Queue<HardStartToStartWorkLinkGroupInfo> front = new Queue<HardStartToStartWorkLinkGroupInfo>();
            front.Enqueue(targetGroup);
            Dictionary<HardStartToStartWorkLinkGroupInfo, HardStartToStartWorkLinkGroupInfo> cameFrom = new Dictionary<HardStartToStartWorkLinkGroupInfo, HardStartToStartWorkLinkGroupInfo>();
            cameFrom[targetGroup] = null;
            while (front.Count > 0)
            {
                HardStartToStartWorkLinkGroupInfo item = front.Dequeue();
                HardStartToStartWorkLinkGroupInfo[] neighbours = linkMap.GetT1ValuesByT2(item)
                    .Concat(linkMap.GetT2ValuesByT1(item))
                    .Where(x => !cameFrom.ContainsKey(x))
                    .ToArray();
                neighbours.ForEach(x => cameFrom[x] = item);
                neighbours.ForEach(x => front.Enqueue(x));
                if (neighbours.Any(x => x == sourceGroup))
                {
                    break;
                }
            }

            List<HardStartToStartWorkLinkGroupInfo> chain = new List<HardStartToStartWorkLinkGroupInfo>();
            HardStartToStartWorkLinkGroupInfo current = sourceGroup;
            while (current != null)
            {
                chain.Add(current);
                current = cameFrom[current];
            }

            if (chain.Count < 2)
            {
                throw new Exception();
            }

            List<WorkLink> links = new List<WorkLink>();
            for (int i = 0; i < chain.Count - 1; i++)
            {
                HardStartToStartWorkLinkGroupInfo first = chain[i];
                HardStartToStartWorkLinkGroupInfo second = chain[i + 1];
                WorkLink link = linkMap.GetLink(first, second) ?? linkMap.GetLink(second, first);
                links.Add(link);
            }

            return links;
        }

        /// <summary>
        /// Converts a restriction given for sourceGroup's first work into one for targetWork.
        /// Within the same SS group, only the offset inside the group applies. Within the same hard
        /// group, the end-to-start chain between SS groups is walked first. Across hard groups of
        /// the soft group, the soft inter-group shifts are used.
        /// </summary>
        private PossibleStartPlaces AdjustRestrictionForInterGroupShifts(Work targetWork, HardStartToStartWorkLinkGroupInfo sourceGroup, SoftWorkLinkGroupInfo softWorkLinkGroup, PossibleStartPlaces restrictions)
        {
            HardStartToStartWorkLinkGroupInfo targetGroup = softWorkLinkGroup.GetSsHardGroup(targetWork);
            if (sourceGroup == targetGroup)
            {
                return MapRestrictionToWorkFromSsGroup(targetGroup, targetWork, restrictions);
            }

            HardWorkLinkGroupInfo sourceHardGroup = softWorkLinkGroup.GetGroup(sourceGroup.First);
            HardWorkLinkGroupInfo targetHardGroup = softWorkLinkGroup.GetGroup(targetGroup.First);
            if (sourceHardGroup == targetHardGroup)
            {
                PossibleStartPlaces chainRestrictions = MapRestrictionsByEsLinkInterGroupChain(sourceGroup, targetGroup, restrictions, targetHardGroup);
                return MapRestrictionToWorkFromSsGroup(targetGroup, targetWork, chainRestrictions);
            }

            PossibleStartPlaces softRestrictions = this.MapRestrictionsBySoftLinks(sourceGroup, softWorkLinkGroup, restrictions, targetHardGroup, sourceHardGroup, targetGroup);
            return MapRestrictionToWorkFromSsGroup(targetGroup, targetWork, softRestrictions);
        }

        /// <summary>
        /// Example: a restriction of 08:00–10:00 for the group's first work and an offset of 2h for
        /// the target give 10:00–12:00.
        /// </summary>
        private static PossibleStartPlaces MapRestrictionToWorkFromSsGroup(HardStartToStartWorkLinkGroupInfo group, Work target, PossibleStartPlaces restrictions)
        {
            return restrictions.Shift(group.GetOffset(target));
        }

        /// <summary>
        /// For each shift between the two hard groups, the restriction is carried along the source
        /// hard group's chain to the shift's source SS group. The shift range is then applied, and
        /// the result is carried along the target hard group's chain to targetGroup. Shifts whose
        /// mapping comes out empty are skipped. A single result is returned as it is; several are
        /// intersected.
        /// </summary>
        private PossibleStartPlaces MapRestrictionsBySoftLinks(
            HardStartToStartWorkLinkGroupInfo sourceGroup,
            SoftWorkLinkGroupInfo softWorkLinkGroup,
            PossibleStartPlaces restrictions,
            HardWorkLinkGroupInfo targetHardGroup,
            HardWorkLinkGroupInfo sourceHardGroup,
            HardStartToStartWorkLinkGroupInfo targetGroup)
        {
            SoftWorkLinkGroupInfo.SoftInterGroupShiftInfo[] shifts = softWorkLinkGroup.GetGroupShifts(targetHardGroup, sourceHardGroup).ToArray();
            List<PossibleStartPlaces> mappedRestrictions = new List<PossibleStartPlaces>();
            foreach (SoftWorkLinkGroupInfo.SoftInterGroupShiftInfo shift in shifts)
            {
                PossibleStartPlaces sourceRestrictions = restrictions;
                if (shift.Source != sourceGroup)
                {
                    sourceRestrictions = MapRestrictionsByEsLinkInterGroupChain(sourceGroup, shift.Source, restrictions, sourceHardGroup);
                }

                PossibleStartPlaces shiftedRestrictions = MapRestrictionsByInterSsGroupShift(sourceRestrictions, shift);
                if (shiftedRestrictions == null)
                {
                    continue;
                }

                if (shift.Target != targetGroup)
                {
                    shiftedRestrictions = MapRestrictionsByEsLinkInterGroupChain(shift.Target, targetGroup, shiftedRestrictions, targetHardGroup);
                }

                mappedRestrictions.Add(shiftedRestrictions);
            }

            return mappedRestrictions.Count == 1
                ? mappedRestrictions[0]
                : PossibleStartPlaces.Intersection(mappedRestrictions, this.Parameters.InternalParameters);
        }

        /// <summary>
        /// Applies MapRestrictionsByHardEsLink link by link. At each link, the next group is the SS
        /// group, within targetHardGroup, of the link's work that is not in the current group.
        /// </summary>
        private static PossibleStartPlaces MapRestrictionsByEsLinkInterGroupChain(HardStartToStartWorkLinkGroupInfo sourceGroup, HardStartToStartWorkLinkGroupInfo targetGroup, PossibleStartPlaces restrictions, HardWorkLinkGroupInfo targetHardGroup)
        {
            List<WorkLink> chain = GetEsHardLinkChain(sourceGroup, targetGroup, targetHardGroup);
            if (chain == null)
            {
                throw new Exception();
            }

            HardStartToStartWorkLinkGroupInfo current = sourceGroup;
            foreach (WorkLink link in chain)
            {
                HardStartToStartWorkLinkGroupInfo next = link.Select(x => targetHardGroup.GetGroup(x)).First(x => x != current);
                restrictions = MapRestrictionsByHardEsLink(restrictions, current, next, link);
                current = next;
            }

            return restrictions;
        }

        /// <summary>
        /// Widens a restriction by a shift range between SS groups. Forward, the start moves by the
        /// shift's start and the end by its end. In reverse, each finite bound minus each shift end
        /// is taken, and the min and max of those become the bounds. Example: [10:00, 12:00] with
        /// shift [1h, 3h] gives [11:00, 15:00]; its reverse bounds 10, 8, 14 and 12 give [08:00,
        /// 14:00]. Infinite ends stay infinite, and null is returned when nothing maps.
        /// </summary>
        private static PossibleStartPlaces MapRestrictionsByInterSsGroupShift(PossibleStartPlaces restrictions, SoftWorkLinkGroupInfo.SoftInterGroupShiftInfo shiftInfo)
        {
            TimeSpanInterval shiftRange = shiftInfo.Shift;
            PossibleStartPlaces mapped = restrictions.Map(
                nameof(MapRestrictionsByInterSsGroupShift) + $"({shiftInfo.Source.First.Name} => {shiftRange} => {shiftInfo.Target.First.Name})",
                x =>
                {
                    DateTime start = x.IsStartInfinite ? x.Start : x.Start + shiftRange.Start;
                    DateTime end = x.IsEndInfinite ? x.End : x.End + shiftRange.End;
                    return new DateTimeIntervalC(start, end, false, false);
                },
                x =>
                {
                    DateTime[] bounds = new[] { x.Start, x.End }
                        .Except(DateTime.MinValue)
                        .Except(DateTime.MaxValue)
                        .SelectMany(y => new[] { shiftRange.Start, shiftRange.End }.Select(z => y - z))
                        .Distinct()
                        .ToArray();
                    DateTime start = x.IsStartInfinite ? x.Start : bounds.Min();
                    DateTime end = x.IsEndInfinite ? x.End : bounds.Max();
                    return new DateTimeIntervalC(start, end, false, false);
                });

            if (mapped.Intervals.Count == 0)
            {
                return null;
            }

            return mapped;
        }

        /// <summary>
        /// Finds where the group's first work may start. Each member's start places are shifted by
        /// the difference of offsets into the first work's frame and then intersected. Example:
        /// first work at offset 0 and a member at offset 3h that may start from 12:00; the shift of
        /// -3h lets the first work start from 09:00.
        /// </summary>
        private PossibleStartPlaces GetStartRestrictionForNotPlacedSsHardGroup(HardStartToStartWorkLinkGroupInfo hardStartToStartGroup)
        {
            Work workToPlace = hardStartToStartGroup.First;
            List<PossibleStartPlaces> restrictions = new List<PossibleStartPlaces>();
            foreach (Work work in hardStartToStartGroup.Works)
            {
                TimeSpan offset = hardStartToStartGroup.GetOffset(workToPlace) - hardStartToStartGroup.GetOffset(work);
                PossibleStartPlaces startPlaces = this.GetStartPlacesByWork(hardStartToStartGroup, work);
                startPlaces = startPlaces.Shift(offset);
                restrictions.Add(startPlaces);
            }

            // With shared resources, each candidate start from the intersection is tried. Member
            // works get trial StartTime values, the free windows of all shared resources are
            // intersected, and the union over all candidates is added as one more restriction. The
            // trial StartTime values stay on the works afterwards.
            if (hardStartToStartGroup.SharedResources.Count > 0)
            {
                List<DateTime> possiblePlaces = PossibleStartPlaces.Intersection(restrictions, this.Parameters.InternalParameters).GetStartTimes().ToList();
                List<DateTimeInterval> resourceIntervals = new List<DateTimeInterval>();
                foreach (DateTime possiblePlace in possiblePlaces)
                {
                    hardStartToStartGroup.Works.ForEach(x => x.StartTime = possiblePlace + hardStartToStartGroup.GetOffset(x) + hardStartToStartGroup.GetOffset(workToPlace));
                    List<IList<DateTimeInterval>> resourcePlaces = new List<IList<DateTimeInterval>>();
                    foreach (Resource resource in hardStartToStartGroup.SharedResources)
                    {
                        resourcePlaces.Add(this.GetPossibleStartPlacesForWorksAndResource(hardStartToStartGroup.Works, resource));
                    }

                    List<DateTimeInterval> places = resourcePlaces.Intersection(true).Union(true, true).ToList();
                    resourceIntervals.AddRange(places);
                }

                restrictions.Add(new PossibleStartPlaces(resourceIntervals.Union(false, true).ToArray(), this.Parameters.InternalParameters));
            }

            return PossibleStartPlaces.Intersection(restrictions, this.Parameters.InternalParameters);
        }

        /// <summary>
        /// A link counts as anchored when its other work is placed or belongs to a hard group in
        /// placing, whose stored times are known.
        /// </summary>
        private bool IsLinkToKnownPosition(WorkLink link, Work workToPlace)
        {
            Work[] otherWorks = link.Where(x => x != workToPlace).ToArray();
            if (otherWorks.Any(x => this.RunState.PlacedWorks.Contains(x)))
            {
                return true;
            }

            return otherWorks
                .Select(x => this.WorkLinkGroups[x].GetGroup(x).GetGroup(x))
                .Any(x => this.RunState.HardGroupsInPlacing.ContainsKey(x));
        }

        /// <summary>
        /// Collects start windows for one member of an SS group. They come from soft links to works
        /// that are in the search, outside the group and at a known position, from resources, and
        /// from the earliest allowed start MinStartTime. An empty work with no constraints gets
        /// just [MinStartTime, ∞) and skips the intersection.
        /// </summary>
        private PossibleStartPlaces GetStartPlacesByWork(HardStartToStartWorkLinkGroupInfo hardStartToStartGroup, Work workToPlace)
        {
            List<IList<DateTimeInterval>> constrains = new List<IList<DateTimeInterval>>();
            WorkLink[] links = workToPlace.Get().Flat().Soft()
                .Where((Work x) => this.AllWorks.Contains(x))
                .Where((Work x) => !hardStartToStartGroup.Contains(x))
                .Where((WorkLink x) => this.IsLinkToKnownPosition(x, workToPlace))
                .Links()
                .ToArray();
            foreach (WorkLink link in links)
            {
                bool isMaster = link.MasterWork == workToPlace;
                Work linkedWork = isMaster ? link.SlaveWork : link.MasterWork;
                // An unplaced linked work belongs to a hard group in placing, and its stored time
                // is written into StartTime so the link constraint can read it.
                if (!this.RunState.PlacedWorks.Contains(linkedWork))
                {
                    HardWorkLinkGroupInfo linkedHardGroup = this.WorkLinkGroups[linkedWork].GetGroup(linkedWork).GetGroup(linkedWork);
                    linkedWork.StartTime = this.RunState.HardGroupsInPlacing[linkedHardGroup][linkedWork];
                }

                // If the work is the master, the slave is positioned and the work must start no
                // later than the slave (start-to-start only). Otherwise the master is positioned
                // and the work starts after the master's start or end.
                DateTimeInterval[] constrain = isMaster
                    ? this.GetStartConstrainForChild(link)
                    : this.GetStartConstrainForParent(link);
                constrains.Add(constrain);
            }

            if (workToPlace.ResourceUsages.Count > 0)
            {
                constrains.Add(this.GetPossibleStartPlaceByResources(workToPlace));
            }

            DateTimeInterval minStartInterval = new DateTimeInterval(this.Parameters.MinStartTime, DateTimeInterval.PositiveInfinite, false, false);
            List<DateTimeInterval> places;
            if (constrains.Count == 0 && workToPlace.IsEmpty)
            {
                places = new List<DateTimeInterval> { minStartInterval };
            }
            else
            {
                IList<DateTimeInterval> minStartConstrain = new List<DateTimeInterval> { minStartInterval };
                // The MinStartTime window joins the list so the intersection has a lower bound;
                // the result is wrapped with the work's StartCalendar.
                places = constrains.Concat(minStartConstrain).Intersection(true).Union(true, true).ToList();
            }

            return new PossibleStartPlaces(places, workToPlace.StartCalendar, this.Parameters.InternalParameters);
        }

        /// <summary>
        /// Computes the start windows allowed by resource capacity. Usage of enclosing folders is
        /// added to the work's own per resource: a work using 2 inside a folder using 3 is checked
        /// for 5. Other folders in placing and unplaced works of hard groups in placing count as
        /// well. Exclusive and shared usages are intersected separately, and the shared windows are
        /// calendar-adjusted and merged into the exclusive ones. The result is converted into start
        /// windows.
        /// </summary>
        private List<DateTimeInterval> GetPossibleStartPlaceByResources(Work workToPlace)
        {
            Dictionary<Guid, ResourceUsage> usages = workToPlace.ResourceUsages.ToDictionary(x => x.Resource.Guid);
            Work[] folders = this.WorkLinkGroups[workToPlace].GetFoldersForWork(workToPlace).ToArray();
            foreach (ResourceUsage folderUsage in folders.SelectMany(x => x.ResourceUsages).ToArray())
            {
                ResourceUsage usage = usages.GetDictValueOrDefault(folderUsage.Resource.Guid);
                if (usage == null)
                {
                    ResourceUsage folderBasedUsage = new ResourceUsage(workToPlace, folderUsage.Resource, folderUsage.Usage, Guid.NewGuid(), folderUsage.IsExclusive, null);
                    usages.Add(folderBasedUsage.Resource.Guid, folderBasedUsage);
                }
                else
                {
                    usages[folderUsage.Resource.Guid] = new ResourceUsage(workToPlace, usage.Resource, usage.Usage + folderUsage.Usage, Guid.NewGuid(), usage.IsExclusive, null);
                }
            }

            // Folders in placing other than the work's own reserve their usage from their
            // StartTime with an unbounded end.
            var placingFoldersUsages = this.RunState.FoldersInPlacing.Keys
                .Except(folders)
                .ToArray()
                .SelectMany(x => x.ResourceUsages.Select(y => new { folder = x, ru = y }))
                .GroupBy(x => x.ru.Resource)
                .ToDictionary(x => x.Key, x => x.ToArray());
            Dictionary<Resource, List<ResourceUsageInterval>> additionalRuMap = placingFoldersUsages.ToDictionary(
                x => x.Key,
                x => x.Value
                    .Select(y => new ResourceUsageInterval(new DateTimeInterval(y.folder.StartTime, DateTimeInterval.PositiveInfinite, false, false), y.ru.Usage, true))
                    .ToList());

            foreach (HardWorkLinkGroupInfo placingGroup in this.RunState.HardGroupsInPlacing.Keys.ToArray())
            {
                // Stored times are written into StartTime of these works before their usage
                // intervals are created, and the writes remain afterwards.
                foreach (Work work in placingGroup.Where(x => !this.RunState.PlacedWorks.Contains(x)).Except(workToPlace).ToArray())
                {
                    work.StartTime = this.RunState.HardGroupsInPlacing[placingGroup][work];
                    work.ResourceUsages
                        .Select(x => new { x.Resource, Intervals = ResourceUsageInterval.CreateFromResourceUsage(x).ToArray() })
                        .ToArray()
                        .ForEach(x => additionalRuMap.GetOrAdd(x.Resource, () => new List<ResourceUsageInterval>()).AddRange(x.Intervals));
                }
            }

            List<IList<DateTimeInterval>> exclusiveConstrains = new List<IList<DateTimeInterval>>();
            List<IList<DateTimeInterval>> sharedConstrains = new List<IList<DateTimeInterval>>();
            foreach (ResourceUsage resourceUsage in usages.Values)
            {
                List<ResourceUsageInterval> tempRu = additionalRuMap.GetOrAdd(resourceUsage.Resource, () => new List<ResourceUsageInterval>());
                // GetConstrainForRu adds the temporary intervals to a clone, so the shared run
                // state keeps only real placements.
                IList<DateTimeInterval> constrain = this.GetConstrainForRu(resourceUsage, DateTime.MinValue, DateTime.MaxValue, tempRu);
                (resourceUsage.IsExclusive ? exclusiveConstrains : sharedConstrains).Add(constrain);
            }

            List<DateTimeInterval> exclusivePlaces = exclusiveConstrains.Count != 0
                ? exclusiveConstrains.Intersection(true).Union(true, true).ToList()
                : new List<DateTimeInterval>();
            List<DateTimeInterval> sharedPlaces = sharedConstrains.Count != 0
                ? sharedConstrains.Intersection(true).Union(true, true).ToList()
                : new List<DateTimeInterval>();

            // A null result leaves the exclusive windows unchanged. Otherwise the
            // calendar-adjusted shared windows fill the exclusive list when it is empty, or are
            // intersected with it.
            DateTimeInterval[] integratedPlaces = ConvertCalendarPossibleIntervalsToIntegrated(workToPlace, sharedPlaces);
            if (integratedPlaces != null)
            {
                if (exclusivePlaces.Count == 0)
                {
                    exclusivePlaces.AddRange(integratedPlaces);
                }
                else
                {
                    exclusivePlaces = exclusivePlaces.Intersection(integratedPlaces, true, true).Union(true, true).ToList();
                }
            }

            exclusivePlaces = ConvertResourcesPlacesToStartPlaces(exclusivePlaces, workToPlace).ToList();
            return exclusivePlaces;
        }

        /// <summary>
        /// Turns capacity windows into start windows. The start stays, and the end becomes the
        /// work's GetStartTime for that end with Past rounding. Windows whose converted end is null
        /// or lies before the start are dropped.
        /// </summary>
        private static IList<DateTimeInterval> ConvertResourcesPlacesToStartPlaces(IList<DateTimeInterval> constrain, Work workToPlace)
        {
            return constrain
                .Select(x => new { x.Start, End = workToPlace.GetStartTime(x.End, WorkTimeRoundMode.Past) })
                .Where(x => x.End != null && x.End >= x.Start)
                .Select(x => new DateTimeInterval(x.Start, x.End.Value, false, false))
                .ToArray();
        }

        /// <summary>
        /// Finds start positions for a set of works that use one resource together. Every usage
        /// interval of the set contributes windows where the placed usage plus its own stays within
        /// MaxUsage and which are at least as long as the interval. Each window is moved back to a
        /// start for the whole set. Intersecting the per-interval results keeps the positions where
        /// every interval fits.
        /// </summary>
        private DateTimeInterval[] GetPossibleStartPlacesForWorksAndResource(ReadOnlyCollection<Work> works, Resource resource)
        {
            ResourceUsageIntervalSet resourcesUsageIntervals = new ResourceUsageIntervalSet(resource);
            works
                .SelectMany(x => x.ResourceUsages)
                .Where(x => x.Resource == resource)
                .ForEach(x => resourcesUsageIntervals.AddRange(ResourceUsageInterval.CreateFromResourceUsage(x).ToArray()));

            ResourceUsageIntervalSet placedIntervals = this.RunState.ResourcesUsageIntervals[resource];
            List<DateTimeInterval[]> places = new List<DateTimeInterval[]>();
            foreach (ResourceUsageInterval ru in resourcesUsageIntervals)
            {
                DateTimeInterval[] freeIntervals = placedIntervals
                    .GetIntervals(DateTime.MinValue, DateTime.MaxValue, x => resource.MaxUsage >= x.Usage + ru.Usage, x => x.Interval)
                    .ToArray();
                TimeSpan offset = ru.Interval.Start - resourcesUsageIntervals.Start;
                freeIntervals = freeIntervals
                    .Union(true, true)
                    .Where(x => x.Length >= ru.Interval.Length)
                    .ToArray();
                // Example: an interval 1h after the set start and 2h long, with a free window of
                // 10:00–16:00, shifts back to 09:00–15:00 and trims to 09:00–13:00.
                freeIntervals = freeIntervals
                    .Shift(-offset)
                    .Select(x => new DateTimeInterval(x.Start, x.IsEndInfinite ? x.End : x.End - ru.Interval.Length, x.IncludeStart, x.IncludeEnd))
                    .ToArray();
                places.Add(freeIntervals);
            }

            return places.Intersection(false).ToArray();
        }

        /// <summary>
        /// Snaps shared windows to the work's calendar. Finite windows with no working time are
        /// dropped. The start moves forward and the end back to working time found within the
        /// window's length, and windows separated only by non-working time are merged. Returns null
        /// when none remain.
        /// </summary>
        private static DateTimeInterval[] ConvertCalendarPossibleIntervalsToIntegrated(Work workToPlace, IList<DateTimeInterval> possibleDiscreteIntervals)
        {
            DateTimeInterval[] workingIntervals = possibleDiscreteIntervals
                .Where(x => x.IsStartInfinite || x.IsEndInfinite || workToPlace.Calendar.HaveWorkingTimes(x))
                .ToArray()
                .Select(x =>
                {
                    DateTime start = x.IsStartInfinite
                        ? x.Start
                        : workToPlace.Calendar.FindWorkInterval(x.Start, x.Length, Calendar.SearchDirection.After, true).Start;
                    DateTime end = x.IsEndInfinite
                        ? x.End
                        : workToPlace.Calendar.FindWorkInterval(x.End, x.Length, Calendar.SearchDirection.Before, true).End;
                    return new DateTimeInterval(start, end, x.IncludeStart, x.IncludeEnd);
                })
                .ToArray();
            DateTimeInterval[] integrated = IntegrateIntervalsByWorkTime(workingIntervals, workToPlace.Calendar).ToArray();
            if (integrated.Length == 0)
            {
                return null;
            }

            return integrated;
        }

        /// <summary>
        /// Joins consecutive intervals while the gap between them holds no working time, and yields
        /// one interval spanning each run. Example: Friday 09–18 and Monday 09–18 with a
        /// non-working weekend between them give one interval from Friday 09 to Monday 18. The gaps
        /// are taken between neighbours in input order.
        /// </summary>
        private static IEnumerable<DateTimeInterval> IntegrateIntervalsByWorkTime(IEnumerable<DateTimeInterval> intervals, Calendar calendar)
        {
            List<DateTimeInterval> currentIntegration = new List<DateTimeInterval>();
            foreach (DateTimeInterval interval in intervals)
            {
                if (currentIntegration.Count > 0
                    && calendar.HaveWorkingTimes(new DateTimeInterval(currentIntegration[currentIntegration.Count - 1].End, interval.Start, false, false)))
                {
                    yield return new DateTimeInterval(currentIntegration[0].Start, currentIntegration[currentIntegration.Count - 1].End, false, false);
                    currentIntegration.Clear();
                }

                currentIntegration.Add(interval);
            }

            if (currentIntegration.Count > 0)
            {
                yield return new DateTimeInterval(currentIntegration[0].Start, currentIntegration[currentIntegration.Count - 1].End, false, false);
            }
        }

        /// <summary>
        /// Returns the windows where the resource still has room for ru.Usage. Example: MaxUsage 10
        /// and a usage of 4 accept windows whose recorded usage is at most 6.
        /// </summary>
        private IList<DateTimeInterval> GetConstrainForRu(ResourceUsage ru, DateTime minTime, DateTime maxTime, IList<ResourceUsageInterval> tempRu)
        {
            ResourceUsageIntervalSet usageIntervals = this.RunState.ResourcesUsageIntervals[ru.Resource].Clone();
            usageIntervals.AddRange(tempRu);
            return usageIntervals
                .GetIntervals(minTime, maxTime, x => ru.Resource.MaxUsage >= x.Usage + ru.Usage, x => x)
                .Select(x => x.Interval)
                .ToArray();
        }

        /// <summary>
        /// A parent link lets the work start from the master's start (start-to-start) or from its
        /// end (end-to-start), with no upper bound; other link types throw.
        /// </summary>
        private DateTimeInterval[] GetStartConstrainForParent(WorkLink parentLink)
        {
            switch (parentLink.LinkType)
            {
                case WorkLinkType.StartToStart:
                    return new[] { new DateTimeInterval(parentLink.MasterWork.StartTime, DateTimeInterval.PositiveInfinite, false, false) };
                case WorkLinkType.EndToStart:
                    return new[] { new DateTimeInterval(parentLink.MasterWork.EndTime, DateTimeInterval.PositiveInfinite, false, false) };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only start-to-start is supported here, bounding the work's start by the slave's start;
        /// other link types throw.
        /// </summary>
        private DateTimeInterval[] GetStartConstrainForChild(WorkLink childLink)
        {
            if (childLink.LinkType == WorkLinkType.StartToStart)
            {
                return new[] { new DateTimeInterval(DateTimeInterval.NegativeInfinite, childLink.SlaveWork.StartTime, false, false) };
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// An empty restriction returns false, so the caller stops offering times. Otherwise the
        /// restriction is added, and minTime and maxTime are narrowed using its first interval's
        /// start and its last interval's end.
        /// </summary>
        private bool TryAddConstrainIntervals(List<PossibleStartPlaces> constrainIntervals, PossibleStartPlaces item, ref DateTime minTime, ref DateTime maxTime)
        {
            if (item.Intervals.Count == 0)
            {
                return false;
            }

            constrainIntervals.Add(item);
            if (constrainIntervals.Count == 1)
            {
                minTime = item.Intervals[0].Start;
                maxTime = item.Intervals[item.Intervals.Count - 1].End;
            }
            else
            {
                minTime = new[] { minTime, item.Intervals[0].Start }.Max();
                maxTime = new[] { maxTime, item.Intervals[item.Intervals.Count - 1].End }.Min();
            }

            return true;
        }

        /// <summary>
        /// Candidate start windows paired with a calendar that is shifted and mapped together with
        /// them, so time conversions also move the working-time information. Shift, Map, Rename and
        /// Intersection return new instances.
        /// </summary>
        private sealed class PossibleStartPlaces
        {
            public readonly IList<DateTimeInterval> Intervals;
            public readonly Calendar Calendar;
            public readonly InternalDecisionSearchParameters Parameters;

            /// <summary>
            /// Without a calendar, Calendar.AlwaysWork is used.
            /// </summary>
            public PossibleStartPlaces(IList<DateTimeInterval> intervals, InternalDecisionSearchParameters parameters)
                : this(intervals, Calendar.AlwaysWork, parameters)
            {
            }

            public PossibleStartPlaces(IList<DateTimeInterval> intervals, Calendar calendar, InternalDecisionSearchParameters parameters)
            {
                this.Intervals = intervals;
                this.Calendar = calendar;
                this.Parameters = parameters;
            }

            /// <summary>
            /// Intersects the windows of all items and combines their calendars with
            /// Calendar.Intersect. Each interval is rebuilt from its start and end only before
            /// intersecting.
            /// </summary>
            public static PossibleStartPlaces Intersection(IList<PossibleStartPlaces> items, InternalDecisionSearchParameters parameters)
            {
                List<DateTimeInterval> interval = items
                    .Select(x => x.Intervals.Select(y => new DateTimeInterval(y.Start, y.End)))
                    .Intersection(true)
                    .ToList();
                Calendar calendar = Calendar.Intersect(null, items.Select(x => x.Calendar).ToArray());
                return new PossibleStartPlaces(interval, calendar, parameters);
            }

            /// <summary>
            /// Intervals and calendar are shifted by the same offset so they stay aligned.
            /// </summary>
            public PossibleStartPlaces Shift(TimeSpan offset)
            {
                List<DateTimeInterval> shiftedInterval = this.Intervals.Shift(offset).ToList();
                Calendar shiftedCalendar = this.Calendar.Shift(offset);

                return new PossibleStartPlaces(shiftedInterval, shiftedCalendar, this.Parameters);
            }

            /// <summary>
            /// Keeps the intervals; only the calendar's name changes.
            /// </summary>
            public PossibleStartPlaces Rename(string name)
            {
                Calendar changedCalendar = this.Calendar.ChangeName(name);

                return new PossibleStartPlaces(this.Intervals, changedCalendar, this.Parameters);
            }

            /// <summary>
            /// Builds interval mappers from four point mappers, forward start and end plus their
            /// reverse, and passes them to the interval-based Map.
            /// </summary>
            public PossibleStartPlaces Map(string name, Func<DateTime, DateTime?> startMapper, Func<DateTime, DateTime?> endMapper, Func<DateTime, DateTime?> reverseStartMapper, Func<DateTime, DateTime?> reverseEndMapper)
            {
                Func<DateTimeIntervalC, DateTimeIntervalC> forwardIntervalMapper = GetIntervalMapper(startMapper, endMapper);
                Func<DateTimeIntervalC, DateTimeIntervalC> reverseIntervalMapper = GetIntervalMapper(reverseStartMapper, reverseEndMapper);
                return this.Map(name, forwardIntervalMapper, reverseIntervalMapper);
            }

            /// <summary>
            /// The include flags of the input interval are carried over to the result.
            /// </summary>
            private static Func<DateTimeIntervalC, DateTimeIntervalC> GetIntervalMapper(Func<DateTime, DateTime?> startMapper, Func<DateTime, DateTime?> endMapper)
            {
                return x =>
                {
                    DateTime? start = startMapper(x.Start);
                    DateTime? end = endMapper(x.End);
                    // A null from either mapper or an inverted result drops the interval.
                    if (start == null || end == null || start > end)
                    {
                        return null;
                    }

                    return new DateTimeInterval(
                        start.Value,
                        end.Value,
                        x.IncludeStart,
                        x.IncludeEnd);
                };
            }

            /// <summary>
            /// The calendar is mapped with the same forward and reverse pair as the intervals, so
            /// it follows them.
            /// </summary>
            public PossibleStartPlaces Map(string name, Func<DateTimeIntervalC, DateTimeIntervalC> mapper, Func<DateTimeIntervalC, DateTimeIntervalC> reverseMapper)
            {
                //Проверка маппинга (что есть обратный маппинг.
                this.ValidateMapping(mapper, reverseMapper, out List<DateTimeInterval> mappedIntervals);

                //Слияние пересекающихся
                List<DateTimeInterval> resultIntervals = mappedIntervals.Union(false, true).ToList();

                Calendar resultCalendar = this.Calendar.Map(name, mapper, reverseMapper);

                return new PossibleStartPlaces(resultIntervals, resultCalendar, this.Parameters);
            }

            /// <summary>
            /// The reverse result is only tested for null. Accepted results are collected in input
            /// order.
            /// </summary>
            private void ValidateMapping(Func<DateTimeIntervalC, DateTimeIntervalC> mapper, Func<DateTimeIntervalC, DateTimeIntervalC> reverseMapper, out List<DateTimeInterval> mappedIntervals)
            {
                //Проверка маппинга (что есть обратный маппинг.
                mappedIntervals = new List<DateTimeInterval>();
                foreach (DateTimeInterval interval in this.Intervals)
                {
                    DateTimeIntervalC result = mapper(interval);
                    if (result != null)
                    {
                        DateTimeIntervalC reverted = reverseMapper(result);
                        if (reverted != null)
                        {
                            mappedIntervals.Add(result);
                        }
                    }
                }
            }

            /// <summary>
            /// Offers one start time per window: the start of the first working interval the
            /// calendar finds from the window start. The search covers at most the window length,
            /// capped by MaxSearchDelta. Example: a window of 08:00–20:00, a MaxSearchDelta of 4h
            /// and a calendar working from 09:00 give 09:00. A found time outside the window, other
            /// than its exact start, is skipped.
            /// </summary>
            public IEnumerable<DateTime> GetStartTimes()
            {
                foreach (DateTimeInterval interval in this.Intervals)
                {
                    TimeSpan minDelta = interval.Length;
                    if (minDelta > this.Parameters.MaxSearchDelta)
                    {
                        minDelta = this.Parameters.MaxSearchDelta;
                    }

                    DateTimeIntervalC startTime = this.GetStartInterval(interval.Start, minDelta);
                    if (startTime == null)
                    {
                        continue;
                    }

                    DateTime placeTime = startTime.Start;
                    if (!interval.Contains(placeTime, false) && !interval.Start.Equals(placeTime))
                    {
                        continue;
                    }

                    yield return placeTime;
                }
            }

            /// <summary>
            /// When the calendar finds nothing, the search is retried once on a cached copy; null
            /// is returned if that also finds nothing.
            /// </summary>
            private DateTimeIntervalC GetStartInterval(DateTime intervalStart, TimeSpan maxDelta)
            {
                DateTimeIntervalC closestWorkingInterval = this.Calendar.FindWorkInterval(intervalStart, maxDelta, Calendar.SearchDirection.After, true);
                if (closestWorkingInterval != null)
                {
                    return closestWorkingInterval;
                }

                // Если интересующей работы в графике загрузки нет, загружаем из бд с запасом интервала.
                Calendar newCalendar = this.Calendar.Cache();
                // The loaded span is twice MaxSearchDelta from the start, for example 8h for a 4h
                // delta, while the retried search still covers only maxDelta.
                newCalendar.GetWorkingTimes(intervalStart, intervalStart + this.Parameters.MaxSearchDelta + this.Parameters.MaxSearchDelta, false);
                closestWorkingInterval = newCalendar.FindWorkInterval(intervalStart, maxDelta, Calendar.SearchDirection.After, true);
                return closestWorkingInterval;
            }

            public override string ToString()
            {
                // An empty set prints as ∅; otherwise the windows are printed sorted by start and
                // separated by commas.
                return this.Intervals.Count == 0 ? "∅" : this.Intervals.OrderBy(x => x.Start).Select(x => x.ToString()).Join(", ");
            }
        }
    }
#pragma warning restore SA1600 // Elements should be documented
    #endregion
}

/*
 * Splits the given works into linked groups. For each group it turns work durations and links into
 * symbolic equalities and inequalities between start and end variables, then collapses them into
 * groups of works whose relative timing is fixed. EqutationSet stores the equations with indexes
 * by left var, right var and var pair, and drives rewrite rules to a fixed point: chaining,
 * cleanup, and merging vars into HardSs vars (starts a fixed time apart) and then Hard vars
 * (anything tied by equalities, durations included). OffsetInfo is a symbolic offset tree of
 * times, work durations, sums and negations, normalised after every arithmetic step. Remaining
 * opposite inequality pairs between start groups become allowed shift intervals, and everything is
 * packed into start-to-start groups, hard groups and one soft group. The reduction steps must run
 * in the order shown, since the hard pass consumes the HardSs vars made by the start pass.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.GroupMaking
{
    internal static class SoftLinkGroupCalculator
    {
        /// <summary>
        /// Returns one soft group per linked group from GroupSplitter, in the splitter's order;
        /// maxSearchTime is passed through as the open upper bound of one-sided shift intervals.
        /// </summary>
        public static List<SoftWorkLinkGroupInfo> GetSoftLinkedGroupOfWork(IList<Work> works, TimeSpan maxSearchTime)
        {
            var auxiliaryHardWorkGroups = new List<SoftWorkLinkGroupInfo>();

            // Для каждой группы сгенерируем систему
            foreach (var group in GroupSplitter.SplitLinkedGroupOfWork(works))
            {
                var workGroupInfo = GetFlexLinkGroupExtensionWorks(group, maxSearchTime);

                auxiliaryHardWorkGroups.Add(workGroupInfo);
            }

            return auxiliaryHardWorkGroups;
        }

        /// <summary>
        /// Builds and reduces the equation system for one linked group. Equations read Left = Right
        /// + Offset, or Left &gt;= Right + Offset for inequalities. After a first chaining, the
        /// start pass merges every work start into HardSs vars, and the hard pass merges those and
        /// all remaining vars into Hard vars. ClearSet runs before each chaining so that
        /// self-equations and pairs already pinned by an equality do not feed new chains.
        /// </summary>
        private static SoftWorkLinkGroupInfo GetFlexLinkGroupExtensionWorks(Work[] group, TimeSpan maxSearchTime)
        {
            var set = new EqutationSet();

            // Для каждой работы найти среди дополнительных её начало и конец и построить уравнение "Конец = начало + длительность"
            group.ForEach(x => set.GetOrAdd(x));

            // Для каждой связи построить уравнение
            group.SelectMany(x => x.Get().Flat().Links()).ForEach(set.Add);

            // Chaining derives transitive constraints, e.g. A >= B + 2h and B >= C + 1h give A >=
            // C + 3h.
            set.ClearSet();
            set.TryCombineEqByChain();

            // Выставляем все hard в конечные уравнения, если это возможно и упрощаем систему
            set.ClearSet();
            // Start pass: every WorkStart is replaced by a HardSs var, and starts tied to it by
            // equalities with pure time offsets are folded into the same var.
            set.ReplaceHardVars(true);
            set.TryCombineEqByChain();

            set.ClearSet();
            // Hard pass: HardSs vars are replaced by Hard vars, now also following equalities with
            // duration offsets, so a work's end joins its start's var; any var still left gets its
            // own Hard var.
            set.ReplaceHardVars(false);
            set.TryCombineEqByChain();

            set.ClearSet();

            // Теперь мы нашли все ограничения, содержащие Hard. Остались только ограничения между SS вершинами
            var teoryLoops = set.FindSoftLoops().ToArray();
            
            // Для ссылочного равенства
            var distinctTheoryLoopEquations = teoryLoops.SelectMany(x => new[] {x.Item1, x.Item2}).Distinct().ToArray();

            // Находим все Eq, не участвовавшие в ссылочных циклах
            var transposeYql = set.NotReplacement.Except(distinctTheoryLoopEquations)
                .Select(x => ((Equation) null, x)).ToArray();

            // Конкатенируем циклы теории и частные циклы против теории
            var tuples = teoryLoops.Concat(transposeYql).ToArray();

            // Для каждой пары ссылочных циклов по очереди комбинируем
            var ssVarToOffsetsMap = new Dictionary<(VarInfo from, VarInfo to), TimeSpanInterval>();
            // Each tuple is either a pair of opposite equations from FindSoftLoops or a lone
            // equation with a null partner. Both are traced back to HardSs-to-HardSs source
            // equations with pure time offsets, and the bounds go into ssVarToOffsetsMap, keyed
            // (from, to) with an interval for to minus from.
            foreach (var tuple in tuples)
            {
                // Equation does not override Equals, so Distinct works by reference and two
                // members tracing back to the same source count once.
                var eqArray = new[] { tuple.Item1, tuple.Item2 }
                    .Select(GetSsEquation)
                    .SkipNulls()
                    .Where(x => x.Offset.Type == OffsetType.Time)
                    .Distinct()
                    .ToArray();

                // Neither equation traced back to a time offset between start groups, so the tuple
                // adds no bound.
                if (eqArray.Length == 0)
                    continue;

                // One usable equation bounds only one side, so TryAddTimeBounds closes the
                // interval with maxSearchTime.
                if (eqArray.Length == 1)
                {
                    TryAddTimeBounds(eqArray[0]);

                    continue;
                }

                var varCount = eqArray.SelectMany(x => new[] {x.Left, x.Right}).Distinct().Count();

                // Both equations involve a single var, so they relate no two groups.
                if (varCount < 2)
                    continue;

                // Three or four vars mean the two equations relate different pairs, so each is
                // bounded on its own.
                if (varCount > 2)
                {
                    foreach (var equation in eqArray)
                        TryAddTimeBounds(equation);

                    continue;
                }

                // Exactly two vars give a closed interval. With eq0 reading L >= R + a and eq1
                // reading R >= L + b, L - R lies in [a, -b]; for a = 2h and b = -5h that is [2h,
                // 5h], stored under (R, L), with [-5h, -2h] under (L, R).
                var left = eqArray[0].Left;
                var right = eqArray[0].Right;
                var minOffset = eqArray[0].Offset.Offset.Value;
                var maxOffset = -eqArray[1].Offset.Offset.Value;

                AddInterval(right, left, new TimeSpanInterval(minOffset, maxOffset));
                AddInterval(left, right, new TimeSpanInterval(-maxOffset, -minOffset));
            }

            // Теперь приводим все связи к интервалам на старты работ

            // Получаем плоские связи от начала к началу, которые упал в hard группы
            var map = set.SsReplacementEq.GroupBy(x => x.Right)
                .ToDictionary(x => x.Key, x => x.ToDictionary(y => y.Left.SourceWork, y => y.Offset.Offset.Value));

            // Получаем минимальный оффсет до каждой из работ
            var firstWorkMap = map.ToDictionary(x => x.Key, x => x.Value.MinItem(y => y.Value, default));

            // Транспонируем связи на 0 относительно старта первой работы
            map = map.ToDictionary(x => x.Key, x => x.Value.ToDictionary(y => y.Key, y => y.Value - firstWorkMap[x.Key].Value));

            // Меняем все смещения между vars на смещения между первыми работами в hard-группе
            ssVarToOffsetsMap = ssVarToOffsetsMap.ToDictionary(x => x.Key, x => new TimeSpanInterval(x.Value.Start - firstWorkMap[x.Key.from].Value + firstWorkMap[x.Key.to].Value, x.Value.End - firstWorkMap[x.Key.from].Value + firstWorkMap[x.Key.to].Value));

            // Переводим привязки в линки
            var ssHardGroups = map.ToDictionary(x => x.Key, x => CreateSsHardLinkGroup(x.Key, x.Value));

            // HardSs-to-Hard replacement equations show which start groups the hard pass merged;
            // each Hard var yields one hard group built from the start-to-start groups of the
            // HardSs vars replaced by it. ssHardGroups is indexed directly, so every such HardSs
            // var needs start replacement equations.
            var hardGroups = set.HardReplacementEq
                .Where(x => x.Left.Type == VarType.HardSs)
                .GroupBy(x => x.Right)
                .Select(x => CreateHardLinkGroup(x.Select(y => ssHardGroups[y.Left]).ToList()))
                .ToList();

            // Maps each work to the hard group containing it, using the hard groups' own
            // enumeration of their works.
            var workToHardGroupMap = hardGroups.ToChildToParentMap(x => x);

            // Root works from HierarchyHelper.GetRoots, where a work's successors are the linked
            // works of its flattened children; only the first root per hard group is kept, and the
            // lookup expects every root to belong to some hard group.
            var rootWorks = HierarchyHelper.GetRoots(group, x => x, x => x.Get().Child().Flat().LinkedWorks())
                .GroupBy(x => workToHardGroupMap[x])
                .Select(x => x.First())
                .ToHashSet();

            // Закидываем дополнительные связи, которые не влияли
            var noHardWorks = group.Except(hardGroups.SelectMany(x => x));

            // Keys move from HardSs vars to each var's earliest work. Replacement equations read
            // WorkStart = HardSs + shift, so a var difference becomes a first-work difference by
            // adding the to-side shift and subtracting the from-side shift, as applied to
            // ssVarToOffsetsMap above: [2h, 5h] with from shift 1h and to shift 0 gives [1h, 4h].
            var workToOffsetsMap = ssVarToOffsetsMap.ToDictionary(x => (firstWorkMap[x.Key.from].Key, firstWorkMap[x.Key.to].Key), x => x.Value);

            // Создаём ссылочную группу
            return new SoftWorkLinkGroupInfo(group.ToHashSet(), hardGroups.AsReadOnly(), workToHardGroupMap, noHardWorks.ToList().AsReadOnly(), rootWorks, Guid.NewGuid(), workToOffsetsMap);

            // Searches the Sources tree of the equation through FlattenMany for the first equation
            // whose both sides are HardSs vars; yields null for the missing partner of a lone
            // equation or when nothing matches.
            Equation GetSsEquation(Equation equation)
            {
                if (equation == null)
                    return null;

                return equation.FlattenMany(x => x.Sources).FirstOrDefault(x => x.Left.Type == VarType.HardSs && x.Right.Type == VarType.HardSs);
            }

            // Treats eq as Left >= Right + offset with no finite upper bound: Left - Right lies in
            // [offset, maxSearchTime] and Right - Left in [-maxSearchTime, -offset]. An offset of
            // 1h gives [1h, max] and [-max, -1h]. Equalities are bounded the same way.
            void TryAddTimeBounds(Equation eq)
            {
                AddInterval(eq.Right, eq.Left, new TimeSpanInterval(eq.Offset.Offset.Value, maxSearchTime));
                AddInterval(eq.Left, eq.Right, new TimeSpanInterval(-maxSearchTime, -eq.Offset.Offset.Value));
            }

            // Keeps one interval per ordered var pair; a repeated pair is narrowed to the
            // intersection, e.g. [1h, 5h] and [3h, 8h] give [3h, 5h], while disjoint intervals
            // such as [1h, 2h] and [3h, 4h] mean the constraints contradict each other and throw.
            void AddInterval(VarInfo from, VarInfo to, TimeSpanInterval interval)
            {
                var key = (from, to);

                if (!ssVarToOffsetsMap.TryGetValue(key, out var existing))
                {
                    ssVarToOffsetsMap.Add(key, interval);
                    return;
                }

                var intersection = interval.Intersection(existing);

                if (!intersection.HasValue)
                    throw new Exception();

                ssVarToOffsetsMap[key] = intersection.Value;
            }

            // Builds the start-to-start group of one HardSs var from its normalised shifts, where
            // the earliest work sits at zero: raw shifts 3h, 1h and 4h become 2h, 0 and 3h. Shared
            // resources are those appearing in more than one resource usage among the group's
            // works.
            HardStartToStartWorkLinkGroupInfo CreateSsHardLinkGroup(VarInfo ssVar, Dictionary<Work, TimeSpan> workShifts)
            {
                // Ресурсы, используемые несколькими работами группы
                var sharedResources = workShifts.Keys
                    .SelectMany(x => x.ResourceUsages)
                    .GroupBy(x => x.Resource)
                    .Where(x => x.Count() > 1)
                    .Select(x => x.Key)
                    .ToList()
                    .AsReadOnly();

                // firstWorkMap[ssVar].Key is the work at zero shift.
                return new HardStartToStartWorkLinkGroupInfo(workShifts.Keys.ToList().AsReadOnly(), sharedResources, Guid.NewGuid(), workShifts, firstWorkMap[ssVar].Key);
            }
        }

        /// <summary>
        /// Merges start-to-start groups into one hard group and keeps only distinct end-to-start
        /// hard links whose every work lies inside the merged set; links reaching outside it are
        /// dropped.
        /// </summary>
        internal static HardWorkLinkGroupInfo CreateHardLinkGroup(List<HardStartToStartWorkLinkGroupInfo> ssWorkGroups)
        {
            // Получаем множество итоговых работ
            var allWorks = ssWorkGroups.SelectMany(x => x.Works).ToHashSet();

            // Получаем все HardLinks для основных работ, и удаляем те, которые выходят за их пределы
            var hardLinks = allWorks.SelectMany(x => x.Get().Flat().Hard().Links())
                .Distinct()
                .Where(x => x.All(allWorks.Contains))
                .Where(x => x.LinkType == WorkLinkType.EndToStart)
                .ToList()
                .AsReadOnly();

            // Создаём ссылочную группу
            return new HardWorkLinkGroupInfo(allWorks, ssWorkGroups.AsReadOnly(), hardLinks, Guid.NewGuid());
        }
        
        /// <summary>
        /// Holds the equations in a flat set plus three indexes, by Left var, by Right var and by
        /// ordered var pair, which must change together; that is why every insert goes through
        /// TryAdd and every delete through Remove. _workMap caches each work's start var, end var
        /// and duration equation so a work is entered once.
        /// </summary>
        private class EqutationSet
        {
            // Плоский набор
            private readonly HashSet<Equation> _equations = new HashSet<Equation>();

            private readonly TwoDirectionMultiMap<VarInfo, Equation> _leftVarToEqMap = new TwoDirectionMultiMap<VarInfo, Equation>();
            private readonly TwoDirectionMultiMap<VarInfo, Equation> _rightVarToEqMap = new TwoDirectionMultiMap<VarInfo, Equation>();
            private readonly TwoDirectionMultiMap<(VarInfo, VarInfo), Equation> _varPairToEqMap = new TwoDirectionMultiMap<(VarInfo, VarInfo), Equation>();

            private readonly Dictionary<Work, (VarInfo, VarInfo, Equation)> _workMap = new Dictionary<Work, (VarInfo, VarInfo, Equation)>();

            /// <summary>
            /// Equations still describing constraints, as opposed to records of var replacement.
            /// </summary>
            public IEnumerable<Equation> NotReplacement => _equations.Where(x => !x.IsVarReplacement);

            /// <summary>
            /// Replacement records whose target is a HardSs var, i.e. what the start pass folded
            /// into each start group.
            /// </summary>
            public IEnumerable<Equation> SsReplacementEq => _equations.Where(x => x.IsVarReplacement && x.Right.Type == VarType.HardSs);

            /// <summary>
            /// Replacement records whose target is a Hard var, left by the hard pass.
            /// </summary>
            public IEnumerable<Equation> HardReplacementEq => _equations.Where(x => x.IsVarReplacement && x.Right.Type == VarType.Hard);
            
            /// <summary>
            /// Lazily pairs each equation with one unconsumed equation running the opposite way
            /// (Left and Right swapped), such as A &gt;= B + 2h with B &gt;= A - 5h. Each equation
            /// joins at most one pair, which pair forms depends on set enumeration order, and
            /// replacement equations are not filtered out.
            /// </summary>
            public IEnumerable<(Equation, Equation)> FindSoftLoops()
            {
                var startEq = _equations.ToHashSet();
                while (startEq.Count > 0)
                {
                    var leftEq = startEq.First();
                    startEq.Remove(leftEq);
                    var toEq = _leftVarToEqMap.GetByT1Values(leftEq.Right)
                        .Where(startEq.Contains)
                        .FirstOrDefault(x => x.Right == leftEq.Left);

                    if (toEq != null)
                    {
                        startEq.Remove(toEq);
                        yield return (leftEq, toEq);
                    }
                }
            }

            /// <summary>
            /// Renders the non-replacement equations as a text graph with one directed edge from
            /// Left to Right per equation, labelled = or &gt;=.
            /// </summary>
            public string GetDebugGraph()
            {
                var array = _leftVarToEqMap.T1Keys.Concat(_rightVarToEqMap.T1Keys).Distinct().ToArray();

                return GraphToTextConversionHelper.GraphToText(x => _leftVarToEqMap.GetByT1Values(x)
                        .Where(y => !y.IsVarReplacement)
                        .Select(y => (y, y.Right))
                        .Select(y => (y.Item2, GraphToTextConversionHelper.EdgeType.Direct, y.Item1.IsEquality ? "=" : ">=")), x => x.ToString(),
                    x => x.Id, array);
            }

            /// <summary>
            /// Rejects an equation matching one already on the same ordered pair (same kind, same
            /// replacement flag, structurally equal offset) and returns false; otherwise inserts it
            /// into the set and all three indexes. Offset equality is order-sensitive, so 1h +
            /// Duration A and Duration A + 1h are not duplicates.
            /// </summary>
            public bool TryAdd(Equation equation)
            {
                // Проверяем, дубликат ли это
                if (_varPairToEqMap.GetByT1Values((equation.Left, equation.Right))
                    .FirstOrDefault(x => x.IsEquality == equation.IsEquality && x.IsVarReplacement == equation.IsVarReplacement && x.Offset == equation.Offset) != null)
                {
                    return false;
                }

                _equations.Add(equation);
                _leftVarToEqMap.TryAdd(equation.Left, equation);
                _rightVarToEqMap.TryAdd(equation.Right, equation);
                _varPairToEqMap.TryAdd((equation.Left, equation.Right), equation);

                return true;
            }

            /// <summary>
            /// Removes the equation from the set and every index; callers that iterate must use a
            /// snapshot, as ApplyRuleSet does.
            /// </summary>
            public void Remove(Equation eq)
            {
                _equations.Remove(eq);
                _leftVarToEqMap.RemoveByT2(eq);
                _rightVarToEqMap.RemoveByT2(eq);
                _varPairToEqMap.RemoveByT2(eq);
            }

            /// <summary>
            /// Substitutes from = to + offset into every constraint mentioning from and records the
            /// substitution as a replacement equation. For from on the left, from = R + o becomes
            /// to = R + (o - offset); for from on the right, L = from + o becomes L = to + (offset
            /// + o). Example: from = B + 3h with offset 1h becomes to = B + 2h. Replacement records
            /// are never rewritten, so earlier substitutions keep pointing at the var they were
            /// made to.
            /// </summary>
            public bool ReplaceVar(VarInfo from, VarInfo to, OffsetInfo offset)
            {
                if (from == to)
                    return false;

                // Собираем все относящиеся к нему уравнения
                var leftM = _leftVarToEqMap.GetByT1Values(from).Where(x => !x.IsVarReplacement).ToArray();
                var rightM = _rightVarToEqMap.GetByT1Values(from).Where(x => !x.IsVarReplacement).ToArray();

                // Удаляем их
                leftM.Concat(rightM).ForEach(Remove);

                // Добавляем уравнение _right = _left - hard (с пометкой, что это замена)
                var replacementEq = new Equation(from, to, true, true, offset);

                // Если смещение нельзя добавить, значит возникло противоречие
                if (!TryAdd(replacementEq))
                    return false;

                // Добавляем уравнения _left - hardVar = ... - диапазон и _right - hardVar = ... - диапазон
                leftM.Select(x => new Equation(to, x.Right, x.IsEquality, false, x.Offset - offset, x, replacementEq)).ForEach(x => TryAdd(x));
                rightM.Select(x => new Equation(x.Left, to, x.IsEquality, false, offset + x.Offset, x, replacementEq)).ForEach(x => TryAdd(x));

                // True only when at least one constraint moved; through ExpandHardVar this tells
                // ApplyRuleSet whether to run again.
                return leftM.Length != 0 || rightM.Length != 0;
            }

            /// <summary>
            /// Creates a work's start and end vars once, together with End = Start + Duration, and
            /// returns the cached triple on later calls; null comes only when TryAdd refuses the
            /// duration equation.
            /// </summary>
            public (VarInfo, VarInfo, Equation)? GetOrAdd(Work work)
            {
                if (_workMap.TryGetValue(work, out var info))
                    return info;

                var left = new VarInfo(VarType.WorkStart, work);
                var right = new VarInfo(VarType.WorkEnd, work);

                var item = new Equation(right, left, true, false, new OffsetInfo(work));

                if (!TryAdd(item))
                    return null;

                info = (left, right, item);

                _workMap[work] = info;

                return info;
            }

            /// <summary>
            /// Turns a link into SlaveStart &gt;= MasterStart (start-to-start) or SlaveStart &gt;=
            /// MasterEnd (end-to-start) plus MinDelay, or plus zero without one; when MinDelay is
            /// set the constraint becomes an equality. Parent-to-child links add nothing, and an
            /// unknown link type throws.
            /// </summary>
            public void Add(WorkLink link)
            {
                var fromWork = GetOrAdd(link.MasterWork);

                var from = link.LinkType switch
                {
                    WorkLinkType.StartToStart => fromWork?.Item1,
                    WorkLinkType.EndToStart => fromWork?.Item2,
                    WorkLinkType.ParentToChild => null,
                    _ => throw new ArgumentOutOfRangeException(),
                };

                var to = GetOrAdd(link.SlaveWork)?.Item1;

                if (from == null || to == null)
                    return;

                var eq = new Equation(to, from, link.MinDelay.HasValue, false, new OffsetInfo(link.MinDelay ?? TimeSpan.Zero));
                TryAdd(eq);
            }

            /// <summary>
            /// Repeatedly picks a var still used by a constraint (a WorkStart in the start pass; a
            /// HardSs var in the hard pass, else any non-Hard var), replaces it with a fresh merged
            /// var, then folds in every var tied to it by a suitable equality. Each replacement
            /// moves all constraints off the picked var, so the loop ends; after the hard pass
            /// every constraint joins Hard vars only.
            /// </summary>
            public void ReplaceHardVars(bool ss)
            {
                var i = 0;

                while (true)
                {
                    // Rebuilt on each round because the previous replacement changed the
                    // equations.
                    var alsoVar = _leftVarToEqMap.T2Keys.Concat(_rightVarToEqMap.T2Keys).Where(x => !x.IsVarReplacement)
                        .SelectMany(x => new[] {x.Left, x.Right})
                        .FirstOrDefault(x => ss && x.Type == VarType.WorkStart || !ss && x.Type == VarType.HardSs);

                    // Если нет varов без hard на одной из сторон - делаем hard var
                    if (alsoVar == null && !ss)
                    {
                        // Hard-pass fallback: any var not yet merged still gets its own Hard var.
                        alsoVar = _leftVarToEqMap.T2Keys.Concat(_rightVarToEqMap.T2Keys).Where(x => !x.IsVarReplacement)
                            .SelectMany(x => new[] {x.Left, x.Right})
                            .FirstOrDefault(x => x.Type != VarType.Hard);
                    }

                    if (alsoVar == null)
                        break;
                    
                    // The number only labels the var in ToString; identity comes from the Guid in
                    // VarInfo.
                    var newHardVar = new VarInfo(i, ss);

                    i++;

                    // Добавляем вместо него hard
                    ReplaceVar(alsoVar, newHardVar, new OffsetInfo(TimeSpan.Zero));

                    // RemoveEqualEq drops equations whose two sides became the same merged var.
                    ApplyRuleSet(x => ExpandHardVar(newHardVar, x, ss), RemoveEqualEq);
                }
            }

            /// <summary>
            /// Folds the other side of an equality with hardVar into hardVar: hardVar = other + o
            /// gives other = hardVar - o, and other = hardVar + o keeps o, which is k. Example:
            /// hardVar = B + 2h gives B = hardVar - 2h. The start pass skips work ends and non-time
            /// offsets, so only starts a fixed time apart share a HardSs var; the hard pass also
            /// follows durations.
            /// </summary>
            private bool ExpandHardVar(VarInfo hardVar, Equation eq, bool ss)
            {
                if (!eq.IsEquality || eq.IsVarReplacement)
                    return false;

                if (eq.Left != hardVar && eq.Right != hardVar)
                    return false;

                var isLeft = eq.Left == hardVar;

                var other = isLeft ? eq.Right : eq.Left;

                if (ss && other.Type == VarType.WorkEnd)
                    return false;

                // k * (other - left) = eq.Offset
                // (other - left) = eq.Offset / k

                var k = isLeft ? -eq.Offset : eq.Offset;

                if (ss && k.Type != OffsetType.Time)
                    return false;

                // other - hardVar = eq.Offset, если eq.Left == hardVar
                // hardVar - other = -eq.Offset, если eq.Right == hardVar

                return ReplaceVar(other, hardVar, k);
            }

            /// <summary>
            /// Runs both cleanup rules to a fixed point: drop X rel X equations, and for each
            /// constraint equality drop the other constraint equations on the same ordered pair.
            /// </summary>
            public void ClearSet()
            {
                ApplyRuleSet(RemoveEqualEq, RemoveUnEqualityByEquality);
            }

            private bool RemoveEqualEq(Equation eq)
            {
                if (eq.Left != eq.Right)
                    return false;

                Remove(eq);

                return true;
            }

            /// <summary>
            /// Removes one other constraint on the same (Left, Right) pair per call, inequality or
            /// equality alike; the reversed pair is not checked.
            /// </summary>
            private bool RemoveUnEqualityByEquality(Equation eq)
            {
                if (!eq.IsEquality || eq.IsVarReplacement)
                    return false;

                var gal = _varPairToEqMap.GetByT1Values((eq.Left, eq.Right)).Except(eq).FirstOrDefault(x => !x.IsVarReplacement);

                if (gal == null)
                    return false;

                Remove(gal);

                return true;
            }

            public void TryCombineEqByChain()
            {
                ApplyRuleSet(TryCombineEqByChainRule);
            }

            /// <summary>
            /// From leftEq A rel B + o1 and each constraint B rel C + o2 of the same kind with C
            /// not A, derives A rel C + (o1 + o2). Nothing is added when (A, C) already has an
            /// equality, when an inequality would not beat every comparable existing offset, or
            /// when it is a duplicate. Returns after the first addition so ApplyRuleSet restarts on
            /// the changed set.
            /// </summary>
            private bool TryCombineEqByChainRule(Equation leftEq)
            {
                if (leftEq.IsVarReplacement || leftEq.Left == leftEq.Right)
                    return false;

                // Ищем работу A, другим концом заканчивающую работу B
                // Из A выведем все осстальные связи с B равного типа
                // Например A > B > ? : A > ?
                foreach (var current in _leftVarToEqMap.GetByT1Values(leftEq.Right)
                    .Where(x => !x.IsVarReplacement && x.IsEquality == leftEq.IsEquality)
                    .Where(x => x.Right != leftEq.Left)
                    .ToArray())
                {
                    var existedEqualEqivalents = _varPairToEqMap.GetByT1Values((leftEq.Left, current.Right)).ToArray();

                    if (!existedEqualEqivalents.Any(x => x.IsEquality))
                    {
                        var neu = new Equation(leftEq.Left, current.Right, leftEq.IsEquality, false, current.Offset + leftEq.Offset, leftEq, current);

                        // An inequality must tighten the bound: a new 3h against an existing 4h
                        // compares to -1 and is rejected.
                        if (CheckContradictions(existedEqualEqivalents, neu) && TryAdd(neu))
                            return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Walks a snapshot of the equations, tries the rules in order on each, and after the
            /// first rule reporting a change starts over with a fresh snapshot, because rules add
            /// and remove equations. It ends after a full pass with no change, so every rule must
            /// eventually return false.
            /// </summary>
            private void ApplyRuleSet(params Func<Equation, bool>[] rules)
            {
                var wasReplaced = true;
                while (wasReplaced)
                {
                    wasReplaced = false;

                    foreach (var current in _equations.ToArray())
                    {
                        foreach (var func in rules)
                        {
                            wasReplaced |= func(current);

                            if (wasReplaced)
                                break;
                        }

                        if (wasReplaced)
                            break;
                    }
                }
            }

            /// <summary>
            /// Equalities always pass; an inequality passes when every existing offset on the pair
            /// is either incomparable with its own or strictly smaller.
            /// </summary>
            private static bool CheckContradictions(Equation[] equations, Equation neu)
            {
                if (neu.IsEquality)
                    return true;

                return equations.Select(x => CompareOffsets(neu.Offset, x.Offset)).ToArray().All(x => !x.HasValue || x.Value > 0);
            }

            /// <summary>
            /// Returns the sign of left - right when decidable, else null. Times are summed;
            /// durations of left go to positive and of right to negative (negated ones the other
            /// way), and durations on both sides cancel. With none left the time decides; otherwise
            /// only a zero time with durations on one side decides. Examples: 2h + Duration A vs 1h
            /// + Duration A gives 1; Duration A vs 0 gives 1; Duration A + 1h vs 0 gives null. Sets
            /// count a repeated duration once.
            /// </summary>
            private static int? CompareOffsets(OffsetInfo left, OffsetInfo right)
            {
                var positive = new HashSet<OffsetInfo>();
                var negative = new HashSet<OffsetInfo>();

                var time = CollectOffsets(positive, negative, left);
                time -= CollectOffsets(negative, positive, right);

                // Взаимно сокращающиеся длительности
                var common = positive.Where(x => negative.Contains(x)).ToArray();
                common.ForEach(x => positive.Remove(x));
                common.ForEach(x => negative.Remove(x));

                if (positive.Count == 0 && negative.Count == 0)
                    return time.CompareTo(TimeSpan.Zero);

                if (time != TimeSpan.Zero)
                    return null;

                if (positive.Count != 0 && negative.Count == 0)
                    return 1;

                if (negative.Count != 0 && positive.Count == 0)
                    return -1;

                return null;
            }

            /// <summary>
            /// Adds one offset's terms to the two sets and returns its summed time; the caller
            /// swaps the sets for the subtracted side. It expects the flattened form
            /// OptimizeStructure produces: each part is Time, WorkDuration or Neg of one of those,
            /// and anything else throws.
            /// </summary>
            private static TimeSpan CollectOffsets(HashSet<OffsetInfo> positiveSet, HashSet<OffsetInfo> negativeSet, OffsetInfo start)
            {
                var result = TimeSpan.Zero;

                foreach (var part in GetSumParts(start))
                {
                    switch (part.Type)
                    {
                        case OffsetType.Time:
                        case OffsetType.WorkDuration:
                            result += CollectOffsetPart(positiveSet, part);
                            break;
                        case OffsetType.Neg:
                            result -= CollectOffsetPart(negativeSet, part.Chain[0]);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                return result;
            }

            /// <summary>
            /// Time parts contribute their value; duration parts are recorded in the set and
            /// contribute zero.
            /// </summary>
            private static TimeSpan CollectOffsetPart(HashSet<OffsetInfo> set, OffsetInfo offset)
            {
                switch (offset.Type)
                {
                    case OffsetType.Time:
                        return offset.Offset.Value;
                    case OffsetType.WorkDuration:
                        set.Add(offset);
                        return TimeSpan.Zero;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// A Sum is split one level into its chain; any other offset is a single part.
            /// </summary>
            private static IEnumerable<OffsetInfo> GetSumParts(OffsetInfo info)
            {
                if (info.Type != OffsetType.Sum)
                    return new[] { info };

                return info.Chain;
            }
        }

        /// <summary>
        /// Symbolic offset: a fixed Time, a work's duration, a Sum over Chain or a Neg of Chain[0],
        /// with only the fields for its Type set. Operators build new trees and normalise them
        /// through OptimizeStructure, so times and durations combine without a duration value.
        /// </summary>
        private class OffsetInfo : IEquatable<OffsetInfo>
        {
            public readonly OffsetType Type;
            public readonly TimeSpan? Offset;
            public readonly Work WorkForDuration;
            public readonly OffsetInfo[] Chain;

            public OffsetInfo(TimeSpan offset)
            {
                Type = OffsetType.Time;
                Offset = offset;
            }

            public OffsetInfo(Work work)
            {
                Type = OffsetType.WorkDuration;
                WorkForDuration = work;
            }

            /// <summary>
            /// Builds a Sum from the given parts without normalising; the rewrite rules use it, and
            /// the surrounding ApplyRules loop normalises the result.
            /// </summary>
            public OffsetInfo(params OffsetInfo[] chain)
            {
                Type = OffsetType.Sum;
                Chain = chain;
            }

            /// <summary>
            /// Lets the operators and rules build Neg and Sum nodes directly.
            /// </summary>
            private OffsetInfo(OffsetType type, params OffsetInfo[] chain)
            {
                Type = type;
                Chain = chain;
            }

            /// <summary>
            /// A time flips sign, a Neg unwraps, anything else is wrapped in Neg, which
            /// normalisation pushes into sums: -(1h + Duration A) becomes -1h + -Duration A.
            /// </summary>
            public static OffsetInfo operator -(OffsetInfo source)
            {
                var newInfo = source.Type switch
                {
                    OffsetType.Time => new OffsetInfo(-source.Offset.Value),
                    OffsetType.Neg => source.Chain[0],
                    _ => new OffsetInfo(OffsetType.Neg, source)
                };

                return OptimizeStructure(newInfo);
            }

            /// <summary>
            /// Sum of two operands, flattened and simplified: 1h + (2h + Duration A) becomes 3h +
            /// Duration A.
            /// </summary>
            public static OffsetInfo operator +(OffsetInfo first, OffsetInfo second)
            {
                return OptimizeStructure(new OffsetInfo(OffsetType.Sum, first, second));
            }

            public static OffsetInfo operator -(OffsetInfo first, OffsetInfo second)
            {
                return first + -second;
            }

            /// <summary>
            /// Rewrites the tree until no rule applies, trying the rules on each node in the listed
            /// order.
            /// </summary>
            private static OffsetInfo OptimizeStructure(OffsetInfo source)
            {
                return ApplyRules(source, ConcatSumOfSums, RemoveZeroTimeInSum, RemoveSingleSum, SumOffsets, NegTime, RemoveNegNeg, NegOfSum);

                // -(a + b) becomes (-a) + (-b); the new Neg nodes are simplified on later passes.
                OffsetInfo NegOfSum(OffsetInfo info)
                {
                    if (info.Type != OffsetType.Neg)
                        return null;

                    if (info.Chain[0].Type != OffsetType.Sum)
                        return null;

                    return new OffsetInfo(info.Chain[0].Chain.Select(x => new OffsetInfo(OffsetType.Neg, x)).ToArray());
                }

                // -(-x) becomes x.
                OffsetInfo RemoveNegNeg(OffsetInfo info)
                {
                    if (info.Type != OffsetType.Neg)
                        return null;

                    if (info.Chain[0].Type != OffsetType.Neg)
                        return null;

                    return info.Chain[0].Chain[0];
                }

                // The negation of a fixed time becomes that time with its sign flipped.
                OffsetInfo NegTime(OffsetInfo info)
                {
                    if (info.Type != OffsetType.Neg)
                        return null;

                    if (info.Chain[0].Type != OffsetType.Time)
                        return null;

                    return new OffsetInfo(-info.Chain[0].Offset.Value);
                }

                // Merges adjacent times and cancels adjacent x, -x pairs through CreateNewChain;
                // an empty result becomes zero time.
                OffsetInfo SumOffsets(OffsetInfo sum)
                {
                    if (sum.Type != OffsetType.Sum)
                        return null;

                    if (sum.Chain.Length == 1)
                        return null;

                    var chain = CreateNewChain(sum.Chain).ToArray();

                    // Проверка против fixPoint
                    if (chain.Length == sum.Chain.Length)
                        return null;

                    if (chain.Length == 0)
                        return new OffsetInfo(TimeSpan.Zero);

                    return new OffsetInfo(chain);
                }

                // A sum of one part becomes that part.
                OffsetInfo RemoveSingleSum(OffsetInfo sum)
                {

                    if (sum.Type != OffsetType.Sum)
                        return null;

                    if (sum.Chain.Length != 1)
                        return null;

                    return sum.Chain[0];
                }

                // Drops zero times from a sum of two or more parts, or yields zero time if all
                // were zero. Example: 0 + Duration A becomes a one-part sum, which RemoveSingleSum
                // then unwraps.
                OffsetInfo RemoveZeroTimeInSum(OffsetInfo sum)
                {
                    if (sum.Type != OffsetType.Sum)
                        return null;

                    if (sum.Chain.All(x => x.Type != OffsetType.Time || x.Offset != TimeSpan.Zero))
                        return null;

                    if (sum.Chain.Length == 1)
                        return null;

                    var chain = sum.Chain.Where(x => x.Type != OffsetType.Time || x.Offset != TimeSpan.Zero).ToArray();

                    if (chain.Length == 0)
                        return new OffsetInfo(TimeSpan.Zero);

                    return new OffsetInfo(chain);
                }

                // Lifts the parts of nested sums into the outer sum, one level per application.
                OffsetInfo ConcatSumOfSums(OffsetInfo sum)
                {
                    if (sum.Type != OffsetType.Sum)
                        return null;

                    if (sum.Chain.All(x => x.Type != OffsetType.Sum))
                        return null;

                    return new OffsetInfo(sum.Chain.SelectMany(x => x.Type == OffsetType.Sum ? x.Chain : new[] { x }).ToArray());
                }

                // Wraps the root in a one-element array so the root itself can be replaced. Each
                // pass walks the tree with a stack of Chain arrays; the first rewrite is written
                // into the array holding that node and the walk restarts from the root. It returns
                // when a full walk changes nothing.
                OffsetInfo ApplyRules(OffsetInfo info, params Func<OffsetInfo, OffsetInfo>[] rules)
                {
                    var array = new[] {info};

                    var stack = new Stack<OffsetInfo[]>();

                    var anyReplaced = true;
                    while (anyReplaced)
                    {
                        anyReplaced = false;

                        stack.Clear();
                        stack.Push(array);

                        while (stack.Count > 0 && !anyReplaced)
                        {
                            var current = stack.Pop();
                            // Time and WorkDuration leaves have a null Chain.
                            if (current == null)
                                continue;

                            for (var i = 0; i < current.Length; i++)
                            {
                                stack.Push(current[i].Chain);

                                foreach (var rule in rules)
                                {
                                    var neusearch = rule(current[i]);
                                    if (neusearch != null)
                                    {
                                        current[i] = neusearch;
                                        anyReplaced = true;
                                        break;
                                    }
                                }

                                if (anyReplaced)
                                    break;
                            }
                        }
                    }

                    return array[0];
                }
            }

            /// <summary>
            /// Structural equality: same type, time, work and the same parts in the same order,
            /// compared recursively, so a + b and b + a differ.
            /// </summary>
            public bool Equals(OffsetInfo other)
            {
                if (other == null)
                    return false;

                if (ReferenceEquals(this, other))
                    return true;

                return Type == other.Type && Offset == other.Offset && Equals(WorkForDuration, other.WorkForDuration) && Chain == null == (other.Chain == null) &&
                       Chain?.Length == other.Chain?.Length &&
                       (Chain?.Zip(other.Chain, (x, y) => x == y).All(x => x) ?? true);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (ReferenceEquals(this, obj))
                    return true;

                if (obj.GetType() != GetType())
                    return false;

                return Equals((OffsetInfo) obj);
            }

            /// <summary>
            /// Mixes the same fields Equals compares, recursing into Chain in order, so
            /// structurally equal trees hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = (int) Type;

                    hashCode = (hashCode * 397) ^ Offset.GetHashCode();
                    hashCode = (hashCode * 397) ^ (WorkForDuration != null ? WorkForDuration.GetHashCode() : 0);

                    if (Chain != null)
                    {
                        foreach (var offsetInfo in Chain)
                            hashCode = (hashCode * 397) ^ offsetInfo.GetHashCode();
                    }

                    return hashCode;
                }
            }

            /// <summary>
            /// object.Equals handles nulls before calling the overridden Equals.
            /// </summary>
            public static bool operator ==(OffsetInfo left, OffsetInfo right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(OffsetInfo left, OffsetInfo right)
            {
                return !Equals(left, right);
            }

            public override string ToString()
            {
                switch (Type)
                {
                    case OffsetType.Time:
                        return Offset.ToString();
                    case OffsetType.WorkDuration:
                        return "Duration " + WorkForDuration.Name;
                    case OffsetType.Sum:
                        return Chain.Select(x => x.ToString()).Join(" + ");
                    case OffsetType.Neg:
                        return $"-{Chain[0]}";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Single left-to-right pass keeping one pending part: consecutive times are added, and
            /// a part next to its own Neg cancels with it; otherwise the pending part is emitted.
            /// Only neighbours are compared, so x, 1h, -x stays unchanged, while 1h, 2h, Duration
            /// A, -Duration A yields just 3h.
            /// </summary>
            internal static IEnumerable<OffsetInfo> CreateNewChain(IEnumerable<OffsetInfo> chain)
            {
                OffsetInfo tempStay = null;
                foreach (var next in chain)
                {
                    if (tempStay == null)
                    {
                        tempStay = next;
                        continue;
                    }

                    if (tempStay.Type == OffsetType.Time && next.Type == OffsetType.Time)
                    {
                        tempStay = new OffsetInfo(tempStay.Offset.Value + next.Offset.Value);
                        continue;
                    }

                    // Чистим NegInfo(Info), Info
                    if (tempStay.Type == OffsetType.Neg && tempStay.Chain[0] == next || next.Type == OffsetType.Neg && next.Chain[0] == tempStay)
                    {
                        tempStay = null;
                        continue;
                    }

                    yield return tempStay;

                    tempStay = next;
                }

                if (tempStay != null)
                    yield return tempStay;
            }
        }

        /// <summary>
        /// One constraint, read Left = Right + Offset when IsEquality and Left &gt;= Right + Offset
        /// otherwise. A replacement equation records that Left was replaced by Right + Offset.
        /// Equals is not overridden, so sets, Except and Distinct compare by reference;
        /// GetSsEquation follows Sources back to the equations this one was derived from.
        /// </summary>
        private class Equation
        {
            public readonly VarInfo Left;
            public readonly VarInfo Right;
            public readonly bool IsEquality;
            public readonly bool IsVarReplacement;
            public readonly Guid Id = Guid.NewGuid();

            // Для читаемости отладки
            public Equation[] Sources;
            public OffsetInfo Offset;

            public Equation(VarInfo left, VarInfo right, bool isEquality, bool isVarReplacement, OffsetInfo offset, params Equation[] sources)
            {
                Left = left;
                Right = right;
                IsEquality = isEquality;
                Sources = sources;
                IsVarReplacement = isVarReplacement;
                Offset = offset;
            }

            /// <summary>
            /// The offset is left out only for a fixed zero time; duration and composite offsets
            /// have a null time and are always printed.
            /// </summary>
            public override string ToString()
            {
                var additional = string.Empty;

                if (Offset.Offset != TimeSpan.Zero)
                    additional = $" + {Offset}";

                if (IsEquality)
                    return $"{Left} = {Right}{additional}";

                return $"{Left} >= {Right}{additional}";
            }
        }

        private enum OffsetType
        {
            /// <summary>
            /// A fixed TimeSpan held in Offset.
            /// </summary>
            Time,
            
            /// <summary>
            /// The duration of WorkForDuration, kept symbolic.
            /// </summary>
            WorkDuration,
            
            // x + y
            Sum,
            
            // -x
            Neg
        }

        private enum VarType
        {
            WorkStart,
            WorkEnd,
            /// <summary>
            /// Merged var from the hard pass.
            /// </summary>
            Hard,
            /// <summary>
            /// Merged start var from the start pass, shared by starts a fixed time apart.
            /// </summary>
            HardSs,
        }

        /// <summary>
        /// Identified only by its random Id, so each constructed instance is distinct and two vars
        /// for the same work and type are not equal. Number labels merged vars in ToString and
        /// restarts at zero in each ReplaceHardVars call.
        /// </summary>
        private class VarInfo : IEquatable<VarInfo>
        {
            public readonly VarType Type;
            public readonly Work SourceWork;
            public readonly Guid Id = Guid.NewGuid();
            public readonly int Number;

            public VarInfo(VarType type, Work sourceWork)
            {
                Type = type;
                SourceWork = sourceWork;
            }

            public VarInfo(int number, bool isSs)
            {
                Type = isSs ? VarType.HardSs : VarType.Hard;
                Number = number;
            }

            public bool Equals(VarInfo other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return Id.Equals(other.Id);
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                return obj.GetType() == GetType() && Equals((VarInfo) obj);
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }

            public static bool operator ==(VarInfo left, VarInfo right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(VarInfo left, VarInfo right)
            {
                return !Equals(left, right);
            }

            public override string ToString()
            {
                string result;

                switch (Type)
                {
                    case VarType.Hard:
                        result = $"HardVar №{Number}";
                        break;
                    case VarType.HardSs:
                        result = $"SsHardVar №{Number}";

                        break;
                    default:
                        result = $"{Type}: {SourceWork.Name}";
                        break;
                }

                return result;
            }
        }
    }
}

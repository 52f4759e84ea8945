/*
 * Copies parameter values that differ from each synchronization object's linked element onto its
 * source project element, and saves the result through a save set. TryUpdate builds a
 * ParameterUpdater, which first collects the differing parameters for each source element. When a
 * State value is among them, the work is split into ordered frames so that each intermediate state
 * transition is one the project model accepts; planned changes cascade to related elements, and
 * the user is asked before changing elements that are not themselves synchronized. The frames are
 * flattened into a list of SetInfo entries, ordered within each frame by a topological sort of
 * parent-child pairs. TrySetParameters applies these entries to the elements handed over by Modify
 * and logs every change into the shared StringBuilder. A cancelled progress step, a refused
 * question or an unresolvable state conflict stops the update and makes TryUpdate return false.
 */
using SelroLia.DOCs.Common;
using System;
namespace SelroLia.DOCs.Model.Operations.Synchronization
{
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.DOCs.Model.Parameters;
    using SelroLia.DOCs.Resources.ProjectManagement;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.References.ProjectManagement;
    using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SelroLia.DOCs.Common.Helpers;
    using SelroLia.DOCs.Model.Operations.Common;

    internal static class UpdateParametersLogic
    {
        /// <summary>
        /// Returns false when there are no parameters or when collecting the edits was cancelled or
        /// failed. Otherwise it returns the result TrySetParameters reported inside Modify, so true
        /// means the edit loop ran to the end, not that any value actually changed.
        /// </summary>
        public static bool TryUpdate(List<ParameterInfo> parameters, ReferenceObjectSaveSet saveSet,
            List<SynchronizationObject> synchronizedObjects, IWaitingService waitingService,
            ISynchronizationLogger logger, StringBuilder log, IUserInteractionService userInteractionService)
        {
            // Ничего не делаем
            if (parameters == null || parameters.Count == 0)
                return false;

            var processor = new ParameterUpdater(waitingService, userInteractionService, logger, log);
            var objectsForEdit = processor.GetObjectsForEdit(parameters, synchronizedObjects);
            // Null means the user cancelled a progress step or the state processing failed; either
            // way the failure was already handled inside.
            if (objectsForEdit == null)
                return false;

            var sourceElementWithDuplicates = objectsForEdit.Select(x => x.SourceElement);
            // One element can appear in several SetInfo entries, one per frame, so elements are
            // deduplicated by Guid before being handed to Modify as a single batch.
            var sourceElements = sourceElementWithDuplicates.Distinct(x => x.SystemFields.Guid).ToList();

            bool res = false;
            // The lambda captures res so the boolean from TrySetParameters survives the generic
            // Modify call; if Modify never invokes it, res stays false.
            sourceElements.Modify<ProjectElement, List<ProjectElement>>(x => res = processor.TrySetParameters(objectsForEdit, x), saveSet);
            return res;
        }

        /// <summary>
        /// Holds the services of one TryUpdate run: the waiting service drives progress and
        /// cancellation, the interaction service asks yes/no questions, the logger records
        /// per-element synchronization, and _log collects readable lines.
        /// </summary>
        private class ParameterUpdater
        {
            private readonly IWaitingService _waitingService;
            private readonly IUserInteractionService _userInteractionService;
            private readonly ISynchronizationLogger _logger;
            private readonly StringBuilder _log;

            public ParameterUpdater(IWaitingService waitingService, IUserInteractionService userInteractionService,
                ISynchronizationLogger logger, StringBuilder log)
            {
                _waitingService = waitingService;
                _userInteractionService = userInteractionService;
                _logger = logger;
                _log = log;
            }

            /// <summary>
            /// Returns null when the user cancels a progress step or when state processing fails.
            /// Otherwise it returns the entries that still have values, in frame order and, within
            /// a frame, in hierarchy order.
            /// </summary>
            public List<SetInfo> GetObjectsForEdit(List<ParameterInfo> parameters, List<SynchronizationObject> synchronizedObjects)
            {
                var objectsForEdit = new Dictionary<Guid, SetInfo>();

                foreach (var syncObject in synchronizedObjects)
                {
                    string title = string.Format(Messages.SearchingDifferentParametersValues, syncObject.LinkedElement,
                        syncObject.SourceElement);
                    // A false NextStep stops collection immediately and makes TryUpdate return
                    // false.
                    if (!_waitingService.NextStep(title))
                        return null;

                    // Entries are keyed by the source element's Guid, so several synchronization
                    // objects sharing one source element feed the same SetInfo, which keeps the
                    // first SyncObject seen.
                    var setInfo = objectsForEdit.GetOrAdd(syncObject.SourceElement.SystemFields.Guid, () => new SetInfo(syncObject));
                    foreach (var parameter in parameters)
                    {
                        object value;
                        // Only values that differ between the source and the linked element are
                        // queued, each carrying the linked element's value.
                        if (IsParameterChanged(syncObject, parameter, out value))
                            setInfo.ValuesForSet.Add(new ParameterWithValue(parameter, value));
                    }
                }

                // This must run before sorting, because state processing may add entries for
                // related elements to objectsForEdit, and those entries need a place in the
                // hierarchy order.
                var updatedObjectSequence = TryProcessStateChanges(objectsForEdit);
                if (updatedObjectSequence == null)
                    return null;

                // The order holds the Guids that occur in parent-child pairs built from the
                // entries' elements and their ancestors. The result is built frame by frame: for
                // frames F1 and F2 and the order P, C, the list is F1.P, F1.C, F2.P, F2.C, with
                // absent entries and entries without values dropped. One element can therefore
                // appear once per frame.
                var listOrder = SortByHierarchyTopology(objectsForEdit);
                if (listOrder == null)
                    return null;

                // преобразуем в удобный для обработки список
                // ReSharper disable once UnnecessaryEnumerableToList
                return updatedObjectSequence.SelectMany(f => listOrder.Select(x => f.GetDictValueOrDefault(x, null)).SkipNulls()
                    .Where(x => x.ValuesForSet.Count > 0)).ToList<SetInfo>();
            }

            /// <summary>
            /// Сортирует объекты по последовательности вершин в дереве проекта
            /// </summary>
            /// <param name="objectsForEdit"></param>
            /// <returns></returns>
            private static List<Guid> SortByHierarchyTopology(Dictionary<Guid, SetInfo> objectsForEdit)
            {
                // вычисляем пары родитель->ребенок
                var hierarchy = objectsForEdit.Values.Select(x => x.SourceElement)
                    .FlattenManyUnique(x => x.Parent.AsEnumerable().SkipNulls(), x => x.SystemFields.Guid)
                    .ToArray()
                    .Where(x => x.Parent != null)
                    .Select(x => ValueTuple.Create(x.Parent.SystemFields.Guid, x.SystemFields.Guid))
                    .Distinct(x => $"{x.Item1}.{x.Item2}")
                    .ToArray();

                // сортируем методом топологической сортировки
                return GraphAlgorithms.TopologicalSort(hierarchy.SelectMany(x => new[] { x.Item1, x.Item2 })
                    .Distinct().ToArray(), hierarchy).ToList();
            }


            /// <summary>
            /// Разбивает набор объектов на последовательность фреймов с обновлениями, так, что бы итерируя фреймы по
            /// очереди можно было бы перевести состояния объектов в текущее требуемое.
            /// Так же фактически обрабатывает состояния объектов (подменяя для согласования отдельные состояния на 
            /// их интерпретацию в соответствии с логикой и согласованием событий между частями системы).
            /// </summary>
            /// <param name="objectsForEdit">Объекты для редактирования</param>
            /// <returns></returns>
            private Dictionary<Guid, SetInfo>[] TryProcessStateChanges(Dictionary<Guid, SetInfo> objectsForEdit)
            {
                // Нет изменений
                if (!objectsForEdit.Values.Any(x => x.ValuesForSet.Any(y => y.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.State)))
                    return new[] { objectsForEdit };

                // Вычисляем порядок обработки
                var sequence = CalcFrameSequence(objectsForEdit);
                // Null means a conflict that no prefix frame could resolve; TryMergeStates has
                // already logged it.
                if (sequence == null)
                    return null;

                // параметр состояния
                var stateParameter = objectsForEdit.Values.SelectMany(x => x.ValuesForSet).First(x => x.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.State).Parameter;

                // конвертация структуры данных
                Dictionary<Guid, SetInfo> ConvertFrame(Dictionary<Guid, SetInfo> source, bool onlyState,
                    Dictionary<Guid, StateChange> frame, HashSet<Guid> alreadyAsked,
                    ParameterInfo stateParameter)
                {
                    // Each frame starts from a deep clone of all entries, so removing or adding
                    // values for one frame leaves objectsForEdit and the other frames untouched.
                    var converted = source.ToDictionary(x => x.Key, x => x.Value.Clone());
                    foreach (var objInfo in converted)
                    {
                        // на первом проходе обрабатываем все параметры, на всех последующих - только состояния
                        if (onlyState)
                        {
                            // Later frames carry state changes only, so non-state parameters are
                            // written once, in the first frame.
                            objInfo.Value.ValuesForSet.Clear();
                        }
                        else
                        {
                            // The first frame keeps every non-state parameter but drops the
                            // originally requested state, which is replaced below by the state
                            // this frame computes.
                            objInfo.Value.ValuesForSet.RemoveAll(x => x.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.State);
                        }

                        if (frame.TryGetValue(objInfo.Key, out var newState))
                        {
                            // The comparison is with the element's stored state, not with states
                            // reached in earlier frames; a frame entry equal to the stored state
                            // adds no value.
                            if (objInfo.Value.SourceElement.State != newState.NewState)
                            {
                                // Entries without a SyncObject were added by the cascade in
                                // TryCalcFrame. The user is asked once per such element across all
                                // frames, and a refusal aborts the whole update.
                                if (objInfo.Value.SyncObject == null && alreadyAsked.Add(objInfo.Key))
                                {
                                    if (!AskUserForChanges(newState))
                                        return null;
                                }
                                // The planned state is written through the same ParameterInfo that
                                // carried the first State request found.
                                objInfo.Value.ValuesForSet.Add(new ParameterWithValue(stateParameter, newState.NewState));
                            }
                        }
                    }

                    return converted;
                }

                var frames = new List<Dictionary<Guid, SetInfo>>();
                var isFirst = true;
                var alreadyAsked = new HashSet<Guid>();
                foreach (var frame in sequence)
                {
                    // Only the first frame keeps the non-state parameters. Example: moving A from
                    // Suspended to Completed yields frames [A to Executing] and [A to Completed]
                    // if the second step then merges. The first frame carries the other parameters
                    // plus Executing; the second carries only Completed.
                    var converted = ConvertFrame(objectsForEdit, !isFirst, frame, alreadyAsked, stateParameter);
                    if (converted == null)
                        return null;
                    frames.Add(converted);
                    isFirst = false;
                }

                return frames.ToArray();
            }

            /// <summary>
            /// Вычисляем последовательность фреймов с обновлениями состояния для удовлетворения всех изменений
            /// </summary>
            /// <param name="objectsForEdit"></param>
            /// <returns></returns>
            private List<Dictionary<Guid, StateChange>> CalcFrameSequence(Dictionary<Guid, SetInfo> objectsForEdit)
            {
                // конвертация в удобную структуру
                var stateChanges = objectsForEdit.Select(x => ValueTuple.Create(x.Key, x.Value.ValuesForSet.SingleOrDefault(y => y.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.State)))
                    .Where(x => x.Item2 != null).ToDictionary(x => x.Item1, x => new StateChange(objectsForEdit[x.Item1].SourceElement, (ProjectElementState)x.Item2.Value, null));

                // очистка состояний, побывавших в уже обработанном фрейме
                void ClearWantedStates(Dictionary<Guid, StateChange> stateChanges, Dictionary<Guid, StateChange> dictionary)
                {
                    // A wanted state is dropped when an earlier frame already recorded the same
                    // state for that element, so a retried frame does not repeat a transition that
                    // a prefix frame performed.
                    foreach (var item in stateChanges.Where(x => dictionary.ContainsKey(x.Key)).Where(x => dictionary[x.Key].NewState == x.Value.NewState).ToArray())
                    {
                        stateChanges.Remove(item.Key);
                    }
                }

                // The stack holds the frame being resolved on top of the frames waiting for it.
                // prevStates holds, for each element, the latest state reached by frames already
                // emitted to result.
                var result = new List<Dictionary<Guid, StateChange>>();
                var stack = new Stack<Dictionary<Guid, StateChange>>();
                stack.Push(stateChanges);
                var prevStates = new Dictionary<Guid, StateChange>();

                // Обрабатываем узлы стека
                while (stack.Count > 0)
                {
                    // конвертация в удобную структуру
                    stateChanges = stack.Peek().ToDictionary(x => x.Key, x => x.Value);

                    // Пытаемся вычислить очередной фрейм
                    if (TryCalcFrame(objectsForEdit, prevStates, stateChanges, out var prefixChange))
                    {
                        // Clearing happens before prevStates is updated, so only states reached by
                        // earlier frames are removed.
                        ClearWantedStates(stateChanges, prevStates);
                        stack.Pop();
                        // A frame that became empty after clearing is popped but not emitted.
                        if (stateChanges.Count != 0)
                        {
                            result.Add(stateChanges);
                            stateChanges.ForEach(x => prevStates[x.Key] = x.Value);
                        }
                    }
                    else
                    {
                        // Without a prefix change the conflict cannot be settled by an earlier
                        // transition, so the whole sequence fails.
                        if (prefixChange == null)
                            return null;

                        // Досоставление фрейма для согласования префикса
                        var newFrame = prefixChange.AsEnumerable().ToDictionary(x => x.Target.SystemFields.Guid);
                        // The prefix frame is resolved first. The original frame stays below it
                        // and is recomputed afterwards against the updated prevStates. Example: A
                        // wanting Completed while Suspended produces the prefix A to Executing,
                        // which is emitted before the original frame is retried.
                        stack.Push(newFrame);
                    }
                }

                // Each prefix frame in the result precedes the frame that required it.
                return result;
            }

            /// <summary>
            /// Попытка вычислить фрейм с обновлением состояния
            /// </summary>
            /// <param name="objectsForEdit">Объекты для редактирования</param>
            /// <param name="prevStates">Уже обработанные фреймы</param>
            /// <param name="newStates">Состояния для разворачивания согласования</param>
            /// <param name="prefixChange">В случае неуспеха содержит обновление состояния, которое нужно сделать для успешного обновления текущего фрейма</param>
            /// <returns></returns>
            private bool TryCalcFrame(Dictionary<Guid, SetInfo> objectsForEdit, Dictionary<Guid, StateChange> prevStates,
                Dictionary<Guid, StateChange> newStates, out StateChange prefixChange)
            {
                // newStates is edited in place: expanded and merged changes are written back into
                // it, and on success it is the computed frame.
                prefixChange = null;

                // чтобы разобрать все состояния к непротиворечивости можно
                // в цикле разбирать состояния и обновлять текущее состояние
                // до тех пор пока оно не перестанет меняться
                var retry = true;
                // The loop repeats until a pass neither adds an element to newStates nor changes
                // an existing entry, because each newly added change can cascade to further
                // elements.
                while (retry)
                {
                    retry = false;
                    var expandedStates = new List<StateChange>();

                    foreach (var newState in newStates)
                    {
                        var setInfo = objectsForEdit.GetDictValueOrDefault(newState.Key, null);
                        if (setInfo != null)
                        {
                            // Each requested change is expanded into the changes it implies; keys
                            // missing from objectsForEdit are not expanded.
                            var expandedState = ExpandStates(setInfo, newState.Value);
                            expandedStates.AddRange(expandedState);
                        }
                    }

                    // Implied changes are grouped by target element so that all demands on one
                    // element can be merged together.
                    var groups = expandedStates.GroupBy(x => x.Target.SystemFields.Guid).ToDictionary(x => x.Key, x => x.ToArray());
                    var stateChangeErrors = new List<StateChange>();

                    foreach (var group in groups)
                    {
                        // Elements reached only through the cascade get a new SetInfo without a
                        // SyncObject. This is how ConvertFrame later knows to ask the user about
                        // them, and it also puts them into the hierarchy sort.
                        var setInfo = objectsForEdit.GetOrAdd(group.Key, () => new SetInfo(group.Value[0].Target));
                        var pNewStates = group.Value;

                        bool thisUpdated = false;
                        if (newStates.TryGetValue(group.Key, out var thisNewState))
                        {
                            // конкатаннация в цепочку обновлений
                            pNewStates = pNewStates.Concat(thisNewState).ToArray();
                            // The element's own request joins the demands the cascade makes on it.
                            thisUpdated = true;
                        }

                        if (!TryMergeStates(setInfo, pNewStates, prevStates, out var currentUpdate))
                        {
                            // A failed merge with no proposed change is fatal for the whole
                            // calculation.
                            if (currentUpdate == null)
                                return false;

                            // A failed merge with a proposed change is kept as a candidate prefix,
                            // and the remaining groups are still merged in this pass.
                            stateChangeErrors.Add(currentUpdate);
                            continue;
                        }

                        // Обновили что-то кроме текущего состояния
                        retry |= !thisUpdated || thisNewState != currentUpdate;
                        // retry is set when the target is new to newStates or its merged change
                        // differs from the stored one; StateChange equality also compares the
                        // whole Source chain.
                        newStates[group.Key] = currentUpdate;
                    }

                    // если есть расхождения нужно подыскать согласовывающее обновление и передать его вверх
                    if (stateChangeErrors.Count > 0)
                    {
                        // Берем обновление самого глубокого в иерархии объекта
                        prefixChange = stateChangeErrors.MaxItem(x => GetHierarchyDepth(x.Target), null);
                        // When several merges fail, only the change whose target is deepest in the
                        // hierarchy becomes the prefix; the others are recomputed when the frame
                        // is retried after it.
                        return false;
                    }

                }

                // Reached only after a pass with no further changes and no failed merges.
                return true;
            }


            /// <summary>
            /// Returns true only if the user answers Yes.
            /// </summary>
            private bool AskUserForChanges(StateChange change)
            {
                string msg;
                // The last element of the Source chain is the change that started the cascade, so
                // the question names both that originating change and the change it forces on this
                // element.
                var item = change.Flatten(x => x.Source).Last();
                msg = FormatWithConversion(Messages.SyncStateAskUserToChangeUnSynchronizedItems,
                    item.Target.State, item.Target, item.NewState, change.Target.State, change.Target, change.NewState);
                return _userInteractionService.ShowQuestion(msg, "SyncStateAskUserToChangeUnSynchronizedItems") == UserChoice.Yes;
            }

            /// <summary>
            /// One planned state transition, linked through Source to the change that caused it, so
            /// that a chain can be traced back to its originator.
            /// </summary>
            private class StateChange : IEquatable<StateChange>
            {
                public readonly ProjectElement Target;
                public readonly ProjectElementState NewState;
                // длина цепочки
                public readonly int SourceLength;
                public readonly StateChange Source;

                public StateChange(ProjectElement target, ProjectElementState newState, StateChange source)
                {
                    Target = target;
                    NewState = newState;
                    Source = source;
                    // SourceLength is the number of items Flatten yields when following Source
                    // from this change, so a change without a Source has the shortest chain.
                    SourceLength = this.Flatten(x => x.Source).Count();
                }

                public override string ToString()
                {
                    return $"{Source} => {Target}={NewState.GetString()}";
                }

                public bool Equals(StateChange other)
                {
                    if (other is null) return false;
                    if (ReferenceEquals(this, other)) return true;
                    // Equality walks the whole Source chain recursively, so two changes to the
                    // same state of the same target differ when they came through different
                    // chains.
                    return Target.Equals(other.Target) && NewState == other.NewState && Equals(Source, other.Source) && SourceLength == other.SourceLength;
                }

                public override bool Equals(object obj)
                {
                    if (obj is null) return false;
                    if (ReferenceEquals(this, obj)) return true;
                    if (obj.GetType() != GetType()) return false;
                    return Equals((StateChange)obj);
                }

                public override int GetHashCode()
                {
                    // The hash combines the same four members as Equals, which keeps it consistent
                    // with equality.
                    var target = Target.GetHashCode();
                    target = (target * 397) ^ (int)NewState;
                    target = (target * 397) ^ (Source != null ? Source.GetHashCode() : 0);
                    target = (target * 397) ^ SourceLength;
                    return target;
                }

                public static bool operator ==(StateChange left, StateChange right)
                {
                    return Equals(left, right);
                }

                public static bool operator !=(StateChange left, StateChange right)
                {
                    return !Equals(left, right);
                }
            }

            /// <summary>
            /// Разворачивает состояния объекта и его потомков для непротиворечивого согласования между собой.
            /// </summary>
            /// <param name="setInfo"></param>
            /// <param name="newState"></param>
            /// <returns></returns>
            private IEnumerable<StateChange> ExpandStates(SetInfo setInfo, StateChange newState)
            {
                // Состояние не меняется - только сам объект
                if (setInfo.SourceElement.State == newState.NewState)
                {

                    // When the element already has the wanted state nothing cascades, and a single
                    // change keeping its current state is returned. Otherwise each element and
                    // state pair planned by ProjectElement.PlanChangeState becomes a change whose
                    // Source is the request.
                    return setInfo.SourceElement.AsEnumerable().Select(x => new StateChange(x, x.State, newState)).ToArray();
                }

                // Изменения состояний, планируемые при смене состояния объекта
                return ProjectElement.PlanChangeState(newState.NewState, false, setInfo.SourceElement).ToArray()
                    .Select(x => new StateChange(x.Item1, x.Item2, newState));
            }

            /// <summary>
            /// Merges all demands on one element into one change. True returns the accepted change.
            /// False with a change means that change must happen first and becomes a prefix. False
            /// with null means an unresolvable conflict, which is logged.
            /// </summary>
            private bool TryMergeStates(SetInfo setInfo, StateChange[] pNewStates, Dictionary<Guid, StateChange> prevStates, out StateChange change)
            {
                change = null;

                // The number of distinct wanted states picks the branch: one state is the unified
                // case, and several are diverging demands. stateChangeScope keeps, per originating
                // element and wanted state, the shortest chain, sorted by ascending depth of that
                // originator.
                var stateChanges = pNewStates.Select(x => x.NewState).Distinct().ToArray();

                // область состояний чужих родителей в которых имеет смысл искать непротиворечиво обновление
                var stateChangeScope = pNewStates.GroupBy(x => $"{x.Flatten(y => y.Source).Last().Target.SystemFields.Guid} {x.NewState}")
                    .Select(x => x.MinItem(y => y.SourceLength, null))
                    // определяем глубину собственности
                    .Select(x => (x, x.Flatten(y => y.Source).Last().Target))
                    .Select(x => (x.x, x.Target, depth: GetHierarchyDepth(x.Target))).OrderBy(x => x.depth).ToArray();

                // глубина собственности объекта
                var ourDepth = GetHierarchyDepth(setInfo.SourceElement);

                if (stateChanges.Length == 1)
                {
                    // унифицированный случай, когда все достигнутые состояния идентичны

                    var newState = stateChanges.First();
                    // Uses the state reached in earlier frames when there is one, otherwise the
                    // stored state.
                    var currentState = GetEdited(setInfo.SourceElement);
                    // The shortest chain is the one closest to a direct request, and it becomes
                    // the accepted change.
                    var changeStateToParent = pNewStates.MinItem(x => x.SourceLength, default(StateChange));

                    // From the zero value of ProjectElementState toward Suspended, Aborted or
                    // Completed, or from Suspended toward Completed, the element must first pass
                    // through Executing. That transition is returned as the required prefix.
                    if (currentState == 0 && IsToChildrenState(newState) || (currentState == ProjectElementState.Suspended && newState == ProjectElementState.Completed))
                    {
                        change = new StateChange(setInfo.SourceElement, ProjectElementState.Executing, changeStateToParent);
                        return false;
                    }

                    // состояние не изменлось
                    if (currentState == newState || IsLocalChange(newState))
                    {
                        // An unchanged state, or one that CanChangeState allows in local mode, is
                        // accepted.
                        change = changeStateToParent;
                        return true;
                    }

                    if (IsTerminalState(currentState))
                    {
                        // A Completed or Aborted element keeps its state when the demand is
                        // Suspended, Aborted or Completed and every originator is shallower than
                        // the element. In that case the change from an earlier frame is reused, or
                        // a change holding the current state is created.
                        if (IsToChildrenState(newState) && stateChangeScope.All(x => x.depth < ourDepth))
                        {
                            change = prevStates.GetDictValueOrDefault(setInfo.SourceElement.SystemFields.Guid, null) ?? new StateChange(setInfo.SourceElement, currentState, null);
                            return true;
                        }
                    }

                    // Any other transition is reported and fails without a prefix.
                    Log(Messages.SyncStateErrorCantChangeState, currentState, setInfo.SourceElement, newState);
                    return false;
                }

                // Diverging demands can be settled only when none of them is the zero value or
                // Executing.
                if (!stateChanges.Any(x => x == 0 || x == ProjectElementState.Executing))
                {

                    // Определяем последнее достигаемое состояние для шарахающихся в сторону состояние объекта
                    // На объекте мы можем установить только либо последнее достигаемое состояние, либо
                    // родительский объект должен согласованно перейти в соответствующее состояние
                    var change1 = stateChangeScope.Last();
                    // The deepest originator wins. Its demand is usable only if that originator is
                    // not deeper than this element and the state is Completed or Aborted.
                    if (change1.depth <= ourDepth && IsTerminalState(change1.x.NewState))

                    {
                        change = change1.x;
                        // This succeeds only if the element already reached that state in an
                        // earlier frame; otherwise the same change is returned as a prefix to
                        // perform first.
                        return GetEdited(setInfo.SourceElement) == change.NewState;
                    }
                }

                // All pending demands are written to the log, one per line.
                Log(Messages.SyncStateErrorCantMergeStates, setInfo, string.Join(Environment.NewLine, pNewStates.Select(x => x.ToString())));
                return false;

                bool IsTerminalState(ProjectElementState s)
                {

                    return s == ProjectElementState.Completed || s == ProjectElementState.Aborted;
                }

                bool IsToChildrenState(ProjectElementState newState)
                {
                    return newState == ProjectElementState.Suspended || newState == ProjectElementState.Aborted ||
                                                newState == ProjectElementState.Completed;
                }

                // Lets the checks see states planned by earlier frames, falling back to the stored
                // state.
                ProjectElementState GetEdited(ProjectElement element)
                {
                    return prevStates.GetDictValueOrDefault(element.SystemFields.Guid, null)?.NewState ?? element.State;
                }

                // CanChangeState receives GetEdited, so it judges the change against states
                // already planned and not only against stored ones.
                bool IsLocalChange(ProjectElementState state)
                {
                    return ProjectElement.CanChangeState(setInfo.SourceElement, ProjectElement.CheckChangeStateMode.Local, state, GetEdited, false);
                }
            }

            /// <summary>
            /// Глубина объекта в проектной иерархии
            /// </summary>
            /// <param name="pe"></param>
            /// <returns></returns>
            private int GetHierarchyDepth(ProjectElement pe)
            {
                // Counts the elements from pe up through Parent, so deeper elements get larger
                // values; only comparisons between depths are used.
                return pe.Flatten(x => x.Parent).Count();
            }

            private void Log(string message, params object[] args)
            {
                // Appends one formatted line to the log shared with TryUpdate's caller.
                _log.AppendLine(FormatWithConversion(message, args));
            }

            private string FormatWithConversion(string message, params object[] args)
            {
                // ProjectElementState arguments are replaced by their quoted display text before
                // formatting; other arguments pass through unchanged.
                args = args.Select(x => x is ProjectElementState s ? $"'{s.GetString()}'" : x).ToArray();
                return message.FormatWith(args);
            }


            /// <summary>
            /// Applies the entries in the given order to the elements supplied by Modify, matched
            /// by Guid. It returns false only when the user cancels a progress step; an entry whose
            /// element is not among them still counts for progress and logging but changes nothing.
            /// </summary>
            public bool TrySetParameters(List<SetInfo> synchronizedObjects, List<ProjectElement> objectForEdit)
            {
                var objectForEditDict = objectForEdit.ToDictionary(x => x.SystemFields.Guid);

                // Makes sure the synchronization operation is logged once per source element, even
                // though an element can appear in several frames.
                var processedSynced = new HashSet<Guid>();

                foreach (var setInfo in synchronizedObjects)
                {
                    // есть текущие расхождения в датах
                    var isDateChanged = setInfo.ValuesForSet.FirstOrDefault(x => x.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.StartDate)?.DateTimeValue != null || setInfo.ValuesForSet.FirstOrDefault(x => x.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.EndDate)?.DateTimeValue != null;

                    // isDateChanged is true when the entry holds a start or end date. Such dates
                    // are applied together below and skipped in the general loop.
                    var sourceElement = setInfo.SourceElement;

                    string title = Messages.CopyingParametersBetween.FormatWith(
                        setInfo.SyncObject?.LinkedElement?.ToString() ?? string.Empty, sourceElement);
                    if (!_waitingService.NextStep(title))
                        return false;

                    if (setInfo.SyncObject != null && processedSynced.Add(setInfo.SourceElement.SystemFields.Guid))
                    {
                        _logger.LogSynchronizationOperation(Texts.ParametersSynchronization, setInfo.SyncObject.LinkedElement, sourceElement, true);
                    }

                    // From here on, sourceElement refers to the element supplied by Modify for
                    // editing.
                    sourceElement = objectForEditDict.GetDictValueOrDefault(sourceElement.Guid, null);
                    if (sourceElement != null)
                    {
                        _log.AppendLine("> " + title);

                        // Даты обрабатываем все-таки как синхронизацию, потому что даты группы нужно переносить своевременно, а не в момент, когда все объекты в состоянии "выполняется",
                        // иначе группа будет коллапсировать в хаосе. Даты элемента вызывают обновление дат групп проекта.
                        // Удаление такого синхронизированного элемента вызывает необходимость таких обновлений

                        // по дефолту
                        if (isDateChanged)
                        {
                            var startDate = setInfo.ValuesForSet.FirstOrDefault(x => x.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.StartDate)?.DateTimeValue;
                            var endDate = setInfo.ValuesForSet.FirstOrDefault(x => x.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.EndDate)?.DateTimeValue;

                            // A date that is not being changed keeps the element's current value,
                            // so both dates can be passed together.
                            startDate = startDate ?? sourceElement.StartDate;
                            endDate = endDate ?? sourceElement.EndDate;

                            if (sourceElement.StartDate != startDate || sourceElement.EndDate != endDate)
                            {
                                // Each differing date is logged with the element's permission to
                                // modify it; for a disallowed date the log names the element's
                                // state instead of the values.
                                if (sourceElement.StartDate != startDate)
                                {
                                    LogParameterSet(sourceElement, sourceElement.StartDate.ParameterInfo,
                                        sourceElement.StartDate.Value, startDate,
                                        sourceElement.AllowModifyStartDate);
                                }

                                if (sourceElement.EndDate != endDate)
                                {
                                    LogParameterSet(sourceElement, sourceElement.EndDate.ParameterInfo,
                                        sourceElement.EndDate.Value, endDate,
                                        sourceElement.AllowModifyEndDate);
                                }

                                // Both dates are set in one call; whether each one is applied
                                // depends on SetDatesIfAllowed.
                                sourceElement.SetDatesIfAllowed(startDate.Value, endDate.Value);
                            }
                        }


                        foreach (var valWithParameter in setInfo.ValuesForSet)
                        {
                            // Date values were already handled by SetDatesIfAllowed above.
                            if (isDateChanged && (valWithParameter.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.StartDate || valWithParameter.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.EndDate))
                                continue;

                            var value = sourceElement[valWithParameter.Parameter];

                            // For State, the old value is taken from the element's State property
                            // rather than from the parameter value object.
                            var oldValue = valWithParameter.Parameter.Guid == ProjectManagementReferenceObject.FieldKeys.State ? (object)sourceElement.State : value.Value;
                            LogParameterSet(sourceElement, valWithParameter.Parameter, oldValue, valWithParameter.Value, true);

                            value.Value = valWithParameter.Value;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// When isAllowed is false, only the notice naming the element's state and the
            /// parameter is logged, not the values.
            /// </summary>
            private void LogParameterSet(ProjectElement element, ParameterInfo parameter, object oldValue, object newValue, bool isAllowed)
            {
                if (!isAllowed)
                {
                    Log(Messages.TaskStateNotAllowChangingParameter, element.State, parameter.Name);
                    return;
                }

                Log("  {0}: {1} -> {2}", parameter.Name, oldValue, newValue);
            }
        }



        /// <summary>
        /// Reports a change only when both elements have the parameter and the source's value is
        /// not read-only. value receives the linked element's value, so data flows from the linked
        /// element to the source element.
        /// </summary>
        private static bool IsParameterChanged(SynchronizationObject synchronizationObject, ParameterInfo parameterInfo, out object value)
        {
            value = null;
            var sourceParamValue = synchronizationObject.SourceElement.ParameterValues.GetParameter(parameterInfo);
            var destParamValue = synchronizationObject.LinkedElement.ParameterValues.GetParameter(parameterInfo);

            if (sourceParamValue == null || destParamValue == null || sourceParamValue.IsReadOnly)
                return false;

            // Comparer.Default treats two nulls as equal and null as less than any non-null value.
            if (System.Collections.Comparer.Default.Compare(sourceParamValue.Value, destParamValue.Value) != 0)
            {
                value = destParamValue.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// One queued assignment of a value to a parameter.
        /// </summary>
        private class ParameterWithValue
        {
            public readonly ParameterInfo Parameter;
            public readonly object Value;
            public readonly DateTime? DateTimeValue;

            public ParameterWithValue(ParameterInfo parameter, object value)
            {
                Parameter = parameter;
                Value = value;

                if (parameter.Guid == ProjectManagementReferenceObject.FieldKeys.StartDate ||
                    parameter.Guid == ProjectManagementReferenceObject.FieldKeys.EndDate)
                {
                    // Start and end date values are also kept as DateTime so that TrySetParameters
                    // can read them directly.
                    DateTimeValue = (DateTime)value;
                }
            }

            public override string ToString()
            {
                return $"{Parameter} {Value}";
            }

            /// <summary>
            /// Creates a new instance with the same parameter and the same value reference; the
            /// value object itself is not copied.
            /// </summary>
            public ParameterWithValue Clone()
            {
                return new ParameterWithValue(Parameter, Value);
            }
        }

        /// <summary>
        /// Holds, for one element, the values to write and, for directly synchronized elements, the
        /// synchronization object they came from.
        /// </summary>
        private class SetInfo
        {
            public readonly List<ParameterWithValue> ValuesForSet = new List<ParameterWithValue>();
            public readonly ProjectElement SourceElement;
            /// <summary>
            /// Null for elements added by state cascading; ConvertFrame asks the user before
            /// changing those, and TrySetParameters skips the synchronization log for them.
            /// </summary>
            public SynchronizationObject SyncObject;

            public SetInfo(SynchronizationObject syncObject)
            {
                SyncObject = syncObject;
                SourceElement = syncObject.SourceElement;
            }

            public SetInfo(ProjectElement sourceElement)
            {
                SourceElement = sourceElement;
            }

            /// <summary>
            /// Copies the list with cloned entries so that a frame can clear or extend its values
            /// without affecting other frames.
            /// </summary>
            private SetInfo(SetInfo info)
            {
                SourceElement = info.SourceElement;
                SyncObject = info.SyncObject;
                ValuesForSet = info.ValuesForSet.Select(x => x.Clone()).ToList();
            }

            public override string ToString()
            {
                return $"{SourceElement} {ValuesForSet.Count}";
            }

            public SetInfo Clone()
            {
                return new SetInfo(this);
            }
        }
    }
}

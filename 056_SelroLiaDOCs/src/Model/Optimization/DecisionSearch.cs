/*
 * Builds and drives a decision-tree search that reschedules the works of one or several projects.
 * Both public entry points wrap the works and a target function in a ControlOptimization; its
 * Prepare validates the model, prepares it, test-runs the soft work groups, and then builds the
 * OptimizationState that every later call shares. TryRunIterations advances the search one tree
 * path per iteration while recording timing and statistics. AcceptOptimizationResult writes the
 * best path's start times back to the original works and positions the works that follow their
 * parents. Target values are negated durations, so a higher value means a shorter schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Model.Optimization.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.DecisionTree;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation;
using SelroLia.DOCs.Model.Optimization.Statistic;
using SelroLia.DOCs.Model.Optimization.Validation;

namespace SelroLia.DOCs.Model.Optimization
{
    /// <summary> Оптимизатор расчетного запуска. </summary>
    public static class DecisionSearch
    {
        /// <summary> Получает объект управления оптимизации на 1 проект. </summary>
        /// <param name="project"> Проект. </param>
        /// <param name="totalInfo"> Общая информация. </param>
        /// <param name="random"> <see cref="Random"/>. </param>
        /// <param name="userParameters"> Параметры, заданные пользователем. </param>
        public static IControlOptimization OptimizeOneProject(Project project, TotalInfo totalInfo, Random random, DecisionSearchUserParameters userParameters)
        {
	        var allWorks = project.Works;

			// The target ignores the search state and reads the project's current duration, so a
			// project lasting 12.5 days scores -12.5, and shorter schedules score higher.
			decimal Target(DecisionSearchGlobalState<int> _) => (decimal)-project.Duration.TotalDays;

			return new ControlOptimization<int>(totalInfo, random, userParameters, allWorks, 0, Target);
		}

        /// <summary> Получает объект управления оптимизации на проекты. </summary>
        /// <param name="totallInfo"> Доступ к объектам. </param>
        /// <param name="random"> <see cref="Random"/>. </param>
        /// <param name="userParameters"> Параметры, заданные пользователем. </param>
        public static IControlOptimization OptimizeAllProjects(TotalInfo totallInfo, Random random, DecisionSearchUserParameters userParameters)
        {
	        // With a single project the priority-weighted target is not used, and only that
	        // project's duration counts.
	        if (totallInfo.Projects.Count == 1)
		        return OptimizeOneProject(totallInfo.Projects.First(), totallInfo, random, userParameters);

	        var allWorks = totallInfo.AllWorks;

			return new ControlOptimization<int>(totallInfo, random, userParameters, allWorks, 0, GetTargetValue);
        }

        /// <summary>
        /// Sums the negated duration of each project, scaled by its priority and the user's
        /// priority weight. For example, with a weight of 1.5, a 10-day project of priority 2 and a
        /// 5-day project of priority 1 give -30 + -7.5 = -37.5.
        /// </summary>
        private static decimal GetTargetValue(DecisionSearchGlobalState<int> decisionSearchGlobalState)
        {
	        var priorityWeight = (decimal)decisionSearchGlobalState.Parameters.UserParameters.PriorityWeight;

	        return decisionSearchGlobalState.RunState.TotalInfo.Projects.Aggregate(default(decimal),
		        (current, project) => current + (decimal)-project.Duration.TotalDays * project.Priority * priorityWeight);
        }

        /// <summary>
        /// Checks one tree path per iteration, up to count times. It stops early on cancellation,
        /// when the root node is already Explored or Failed, or when the stopper accepts the node
        /// type just returned.
        /// </summary>
        private static void TryRunIterations<T>(OptimizationState<T> state, int count, ProgressCounter counter, Func<DecisionSearchTreeNodeType, bool> stopper, CancellationToken token)
        {
	        for (var i = 0; i < count; i++)
	        {
		        if (token.IsCancellationRequested)
			        return;

				if (state.GlobalState.AllNodes.Type[state.GlobalState.AllNodes.RootNodeIndex] is DecisionSearchTreeNodeType.Explored or DecisionSearchTreeNodeType.Failed)
					return;

        		// The stopwatch runs only around the path check and keeps accumulating across
        		// calls, so the time of this iteration is its Elapsed value after stopping minus
        		// this snapshot.
        		var start = state.Stopwatch.Elapsed;

        		state.Stopwatch.Start();
                var nodeType = state.GlobalState.CheckOneTreePathNotRecursive();
                state.Stopwatch.Stop();

        		state.CurrentIterationCount++;
        		state.IterationTimeCalculator.Add((state.Stopwatch.Elapsed - start).TotalMilliseconds);
				state.IterationStaticticCalculator.AddPoint(state.GlobalState.AllNodes, state.CurrentIterationCount);

						// The counter may be null, in which case progress is not reported.
						counter?.Count(1);

        		if (stopper(nodeType))
	        		return;
	        }
        }

        /// <summary> Принимает оптимизированные даты на проекты и работы. Нужно вызывать после <see cref="TryRunIterations{T}(OptimizationState{T}, int, ProgressCounter, Func{DecisionSearchTreeNodeType, bool}, CancellationToken)"/>. </summary>
        /// <param name="state"> Состояние оптимизации. </param>
        /// <param name="totalInfo"> Общая информация. </param>
        private static void AcceptOptimizationResult<T>(OptimizationState<T> state, TotalInfo totalInfo)
        {
            // Path works are matched to the original works by Guid, and those with no entry in
            // GuidToWorkMap are skipped. Start times must be copied before positioning by parents,
            // because that step reads the path's start times and the validation then checks the
            // updated originals.
            var maxValuePath = state.GlobalState.AcceptMaxValuePath().ToArray();

            foreach (var work in maxValuePath)
            {
                var workOrigin = totalInfo.GuidToWorkMap.GetDictValueOrDefault(work.Guid);

                if (workOrigin != default)
                    workOrigin.StartTime = work.StartTime;
            }

            CalculatePositionsByParents(state, totalInfo, maxValuePath);

            DecisionSearchValidator.ValidatePlacedWorks(maxValuePath.Select(x => totalInfo.GuidToWorkMap
                .GetDictValueOrDefault(x.Guid)).SkipNulls().ToHashSet(), true);
        }

        /// <summary>
        /// Sets the start of each work that needs positioning to its linked parent's start, or to
        /// its project's start when it has no parent. Start times are seeded from the path xes.
        /// </summary>
        private static void CalculatePositionsByParents<T>(OptimizationState<T> state, TotalInfo totalInfo, Work[] xes)
        {
	        // With an empty path there is nothing to position, so the method returns early.
	        if (xes.Length == 0)
		        return;

	        var groupWorkGuidHashSet = state.NeedPositioningByParentWorks.ConvertToHashSet(x => x.Guid);
	        // Topological order over the edges from parent to child places every parent before its
	        // children, so a parent's start is recorded before any child looks it up.
	        var linkedWorks = GraphAlgorithms.TopologicalSort(totalInfo.AllWorks, totalInfo.AllWorks.Select(x => (x.Get().Parent().Hierarchy().LinkedWorks().FirstOrDefault(), x)).Where(x => x.Item1 != default));
			
	        var worksStartTimes = new Dictionary<Guid, DateTime>();
	        // Dictionary.Add throws on a duplicate Guid, so xes must not repeat a work. A work
	        // that needs positioning must not also appear in xes, or the Add calls below throw.
	        xes.ForEach(x => worksStartTimes.Add(x.Guid, x.StartTime));

	        foreach (var work in linkedWorks)
	        {
		        if (!groupWorkGuidHashSet.Contains(work.Guid))
			        continue;

		        // A work with no linked parent starts at the start of its own project; otherwise
		        // it inherits its parent's start. If the parent
		        // has no recorded start, the lookup yields the default DateTime.
		        var parentGuid = work.Get().Parent().Hierarchy().LinkedWorks().FirstOrDefault()?.Guid;

		        if (parentGuid == null)
		        {
			        worksStartTimes.Add(work.Guid, work.Project.Start);
		        }
		        else
		        {
			        var parentStartTime = worksStartTimes.GetDictValueOrDefault(parentGuid.Value);
			        worksStartTimes.Add(work.Guid, parentStartTime);
		        }
	        }

	        foreach (var guid in groupWorkGuidHashSet)
	        {
		        // Every Guid that needs positioning must exist in GuidToWorkMap and must have been
		        // reached in linkedWorks, or these indexers throw.
		        var work = totalInfo.GuidToWorkMap[guid];
		        work.StartTime = worksStartTimes[work.Guid];
	        }
        }

        /// <summary>
        /// Builds the search state from a prepared model. The non-fixed works are split into the
        /// root works, which are searched directly, and the remaining works, and both sets go to
        /// the one-run state together with a map from each work to its group.
        /// </summary>
        private static OptimizationState<T> CreateOptimizationState<T>(Random random, DecisionSearchUserParameters userParameters, PreparedModel preparedModel, T additionalInfo, Func<DecisionSearchGlobalState<T>, decimal> target)
        {
            var allWorks = preparedModel.AllWorks;
            var fixedWorks = preparedModel.FixedWorks;

            // Start times equal to the default DateTime are excluded, so at least one work needs a
            // real start. The millisecond component is then dropped, so 10:00:00.750 becomes
            // 10:00:00.000.
            var minDateTime = allWorks.Select(x => x.StartTime).Except(new DateTime()).Min();
            minDateTime = minDateTime.AddMilliseconds(-minDateTime.Millisecond);

            var usedForSearchWorksList = allWorks.Except(fixedWorks).ToList();

            var allWorksArray = usedForSearchWorksList.Where(x => !x.IsFolder).GetRoots(x => x.Guid, x => x.Get().Child().Flat().LinkedWorks()).ToArray();

            // ToDictionary throws if a work belongs to more than one group.
            var groupInfos = preparedModel.Groups
	            .SelectMany(x => x.Select(y => new { Work = y, Group = x }))
	            .ToDictionary(x => x.Work, x => x.Group);

            var cd = new DecisionSearchOneRunState(usedForSearchWorksList.Except(allWorksArray).ToHashSet(), allWorksArray.ToHashSet(), fixedWorks, preparedModel.TotalInfo, groupInfos);

            var parameters = new DecisionSearchParameters<T>(target, additionalInfo, userParameters, minDateTime, preparedModel.InternalParameters);
            var g = new DecisionSearchGlobalState<T>(cd, random, parameters, groupInfos);
            const int statisticPointCount = 1;
            var statisticCalculator = new IterationStaticticCalculator(preparedModel.AllWorks.Count, statisticPointCount);

            return new OptimizationState<T>(usedForSearchWorksList.Count, g, statisticCalculator, preparedModel.NeedPositioningByParentWorks);
        }

        /// <summary>
        /// Rejects prepared models that contain folder resources, folder works without resource
        /// usages, folder works with links, or start-to-start groups with shared resources. It then
        /// test-runs a small search on each soft work group and throws one AggregateException that
        /// lists every group that failed.
        /// </summary>
        private static void ValidateOptimizationModelAfterPreparing(Random random, DecisionSearchUserParameters userParameters, ProgressCounter counter, PreparedModel preparedModel, CancellationToken token)
        {
	        if (preparedModel.TotalInfo.Resources.Where(x => x.IsFolder).ToArray().Length > 0)
		        throw new Exception();

	        if (preparedModel.TotalInfo.AllWorks.Where(x => x.IsFolder && x.ResourceUsages.Count == 0).ToArray().Length > 0)
		        throw new Exception();

	        if (preparedModel.TotalInfo.AllWorks.Where(x => x.IsFolder && x.Get().Flat().Links().Any()).ToArray().Length > 0)
                throw new Exception();

			if (preparedModel.Groups
				.SelectMany(x => x.Groups.SelectMany(y => y.HardWorkGroups.SelectMany(z => z.StartToStartWorkGroups.Where(b => b.SharedResources.Count > 0))))
				.ToArray().Length > 0)
				throw new NotSupportedException();

			var workGroupInfos = preparedModel.Groups.SelectMany(x => x.Groups).ToList();

			const int iterationCount = 100;

			var totalInfoCopy = preparedModel.TotalInfo;
			var validationExceptions = new List<Exception>();

			// Nested progress counters give each group its own counter of iterationCount steps.
			using var subCounter = counter.GetSubCounter(counter.MaxCount, workGroupInfos.Count, _ => { });

			for (var index = 0; index < workGroupInfos.Count; index++)
			{
				// Cancellation only stops further groups from being checked, and failures already
				// collected are still thrown below.
				if (token.IsCancellationRequested)
					break;
				
				try
				{
					using var subProgressCounter =
						subCounter.GetSubCounter(1, iterationCount, _ => { });

					ValidateGroupAfterPreparing(totalInfoCopy, random, userParameters, subProgressCounter, workGroupInfos, index, preparedModel, token, iterationCount);
				}
				catch (Exception exception)
				{
					// The group index is kept in the message so that the text tree below shows
					// which group failed.
					validationExceptions.Add(new AggregateException($"Ошибка при обработке группы №{index}", exception));
				}
			}

			if (validationExceptions.Count != 0)
				throw new AggregateException(TreeToTextConversionHelper<Exception>.TreeToText(new AggregateException(validationExceptions), x => (x as AggregateException)?.InnerExceptions ?? x.InnerException?.AsEnumerable() ?? Array.Empty<Exception>(), x => x.Message, true), validationExceptions);
        }

        /// <summary>
        /// Checks that a search limited to one group's works can reach at least one Completed node
        /// within iterationCount iterations, and throws otherwise.
        /// </summary>
        private static void ValidateGroupAfterPreparing(TotalInfo info, Random random, DecisionSearchUserParameters userParameters, ProgressCounter counter, List<SoftWorkLinkGroupInfo> groups, int index, PreparedModel preparedModel, CancellationToken token, int iterationCount)
        {
	        SoftWorkLinkGroupInfo workGroup = groups[index];

	        // Collects the resources whose Guid appears in more than one usage within the group,
	        // keeping one instance of each.
	        var resourcesInGroup = workGroup.SelectMany(x => x.ResourceUsages)
		        .Select(x => x.Resource)
		        .GroupBy(x => x.Guid)
		        .Select(x => x.ToArray())
		        .Where(x => x.Length > 1)
		        .Select(x => x[0])
		        .ToArray();

	        // A group with one work and no resource used more than once is skipped without a trial
	        // search.
	        if (resourcesInGroup.Length == 0 && workGroup.Count() == 1)
		        return;

	        var workGroupInfo = workGroup;
	        var ipm = new PreparedModel(info, workGroupInfo.ToList(), workGroupInfo.Where(x => x.IsStartFixed).ToHashSet(), preparedModel.Groups, preparedModel.InternalParameters, preparedModel.NeedPositioningByParentWorks);
	        // The group's works whose start is fixed become the fixed works. The trial target is
	        // the negated span from the earliest placed start to the latest placed end, so works
	        // placed from day 1 to the end of day 4 score -3.
	        var optimizationState = CreateOptimizationState(random, userParameters, ipm, 0, s => (decimal)-(s.RunState.PlacedWorks.Max(x => x.EndTime) - s.RunState.PlacedWorks.Min(x => x.StartTime)).TotalDays);
	        
	        // The trial run stops at the first Completed node, and the scan below confirms that
	        // one was reached.
	        TryRunIterations(optimizationState, iterationCount, counter, x => x == DecisionSearchTreeNodeType.Completed, token);

	        var allNodes = optimizationState.GlobalState.AllNodes;

	        var isSucess = false;
	        for (var nodeIndex = 0; nodeIndex < allNodes.Count; nodeIndex++)
	        {
		        if (allNodes.Type[nodeIndex] == DecisionSearchTreeNodeType.Completed)
		        {
			        isSucess = true;
			        break;
		        }
	        }

			if (!isSucess)
		        throw new Exception();
        }
        
        /// <summary>
        /// Holds the inputs given to the entry points and creates the search state in Prepare.
        /// Every member other than IsPrepared and Prepare reads _optimizationState, so they must be
        /// called only after Prepare has succeeded.
        /// </summary>
        private class ControlOptimization<T> : IControlOptimization
        {
	        private readonly TotalInfo _totalInfo;
	        private readonly Random _random;
	        private readonly DecisionSearchUserParameters _userParameters;
	        private readonly List<Work> _allWorks;
	        private readonly T _additionalInfo;
	        private readonly Func<DecisionSearchGlobalState<T>, decimal> _target;

	        /// <summary>
	        /// Stays null until Prepare passes all validations.
	        /// </summary>
	        private OptimizationState<T> _optimizationState;
	        private Tuple<PreparedModel, PreparationStatistic> _preparedModel;
	        
	        public ControlOptimization(TotalInfo totalInfo, Random random, DecisionSearchUserParameters userParameters, List<Work> allWorks, T additionalInfo, Func<DecisionSearchGlobalState<T>, decimal> target)
	        {
		        _totalInfo = totalInfo;
		        _random = random;
		        _userParameters = userParameters;
		        _allWorks = allWorks;
		        _additionalInfo = additionalInfo;
		        _target = target;
	        }

	        /// <summary>
	        /// Only Explored counts here, so a root that is Failed reports false even though
	        /// TryRunIterations stops at once.
	        /// </summary>
	        public bool IsDecisionTreeFullyExplored
		        => _optimizationState.GlobalState.AllNodes.Type[_optimizationState.GlobalState.AllNodes.RootNodeIndex] == DecisionSearchTreeNodeType.Explored;

	        public bool IsPrepared { get; private set; }

	        public ValidationResult Prepare(ProgressCounter counter, CancellationToken token)
	        {
		        // A second Prepare after success throws. After early validation errors or a thrown
		        // exception IsPrepared stays false, so Prepare may be called again.
		        if (IsPrepared)
			        throw new InvalidOperationException();
		        
		        var firstPrepareValidation = DecisionSearchValidator.ValidateOptimizationModelBeforePreparing(_totalInfo);

		        // When the early validation reports errors, the result is returned without
		        // preparing the model.
		        if (firstPrepareValidation.HasError)
			        return firstPrepareValidation;

				_preparedModel = OptimizationModelPreparator.PrepareOptimizationModel(_totalInfo, _allWorks, _userParameters);

				ValidateOptimizationModelAfterPreparing(_random, _userParameters, counter, _preparedModel.Item1, token);
		        _optimizationState = CreateOptimizationState(_random, _userParameters, _preparedModel.Item1, _additionalInfo, _target);
		        IsPrepared = true;

		        return new ValidationResult();
	        }

	        /// <summary>
	        /// The stopper always returns false, so iterations end only at the count, on
	        /// cancellation, or when the root is Explored or Failed.
	        /// </summary>
	        public void TryRunIterations(int iterationCount, ProgressCounter counter, CancellationToken token)
		        => DecisionSearch.TryRunIterations(_optimizationState, iterationCount, counter, _ => false, token);

	        public void AcceptOptimizationResult() => DecisionSearch.AcceptOptimizationResult(_optimizationState, _totalInfo);

	        public Statistic.Statistic GetOptimizationStatistic()
		        => StatisticCalculator.GetStatistic(_optimizationState, _preparedModel.Item2);
        }

        #region Типы

        /// <summary> Объект экземпляра оптимизации. </summary>
        public interface IControlOptimization
        {
	        /// <summary> Признак того, что оптимизатор уже просмотрел всё дерево поиска решений. </summary>
	        bool IsDecisionTreeFullyExplored { get; }

	        /// <summary> Выполнена ли подготовка к оптимизации. </summary>
	        bool IsPrepared { get; }

	        /// <summary> Подготавливает входные данные к оптимизации. </summary>
	        ValidationResult Prepare(ProgressCounter counter, CancellationToken token);

	        /// <summary> Выполняет заданное число просмотров. </summary>
	        void TryRunIterations(int iterationCount, ProgressCounter counter, CancellationToken token);

	        /// <summary> Принимает оптимизированные даты. </summary>
	        void AcceptOptimizationResult();

	        /// <summary> Возвращает статистику оптимизации. </summary>
	        Statistic.Statistic GetOptimizationStatistic();
        }
        #endregion
    }
}

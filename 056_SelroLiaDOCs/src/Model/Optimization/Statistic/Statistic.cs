/*
 * Turns the state of a finished or running decision-tree search, together with figures collected
 * while preparing the input, into an immutable set of optimization statistics and a multi-line
 * Russian text report. StatisticCalculator.GetStatistic walks the node store from the root,
 * classifies nodes by type and by which choices they hold, and feeds child counts into
 * SequenceStatisticCalculator instances. It then passes the counts, the elapsed time and the
 * prediction to the Statistic constructor. Statistic keeps those values in get-only properties and
 * derives ratios and remaining-work estimates from them on each read. The report text is built
 * once, on the first read of StatisticText, and then cached.
 */
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.TextFormatters;
using SelroLia.DOCs.Model.Optimization.Model;
using SelroLia.DOCs.Model.Optimization.Model.DecisionTree;
using SelroLia.DOCs.Model.Optimization.Model.State;
namespace SelroLia.DOCs.Model.Optimization.Statistic
{
	/// <summary>
	/// Рассчитывает статистику оптимизации
	/// </summary>
	public class Statistic
	{
		/// <summary>
		/// Кэшированный текст статистики
		/// </summary>
		private string _statText = null;

		/// <summary>
		/// Текст статистики
		/// </summary>
		public string StatisticText => this._statText ?? (this._statText = this.GetStatisticText());

		/// <summary>
		/// Номер итерации
		/// </summary>
		public int FinalIterationCount { get; }

		/// <summary>
		/// Размер дерева
		/// </summary>
		public int TotalNodesCount { get; }

		/// <summary>
		/// K Размещаемых работ
		/// </summary>
		public int WorksToPlaceCount { get; }

		/// <summary>
		/// Время итераций
		/// </summary>
		public TimeSpan TotalIterationTime { get; }

		/// <summary>
		/// Кол выполненных итераций
		/// </summary>
		public int CompletedRunCount { get; }

		/// <summary>
		/// Кол не выполненных итераций
		/// </summary>
		public int FailRunCount { get; }

		/// <summary>
		/// Узлов выбора времени
		/// </summary>
		public int TimeChoiceNodeCount { get; }

		/// <summary>
		/// Статистика подготовки
		/// </summary>
		public PreparationStatistic PreparationStatistic { get; }

		/// <summary>
		/// Предполагаемое итераций для исчерпания пространства решений
		/// </summary>
		public int EstimatedTotalIterationCount { get; }

		/// <summary>
		/// Предполагаемое оставшееся итераций для исчерпания пространства решений
		/// </summary>
		public int EstimatedRemainingIterationCount => Math.Max(0, this.EstimatedTotalIterationCount - this.FinalIterationCount);

		/// <summary>
		/// Предполагаемое оставшееся время для исчерпания пространства решений
		/// </summary>
		public TimeSpan EstimatedRemainingIterationTime => TimeSpan.FromMilliseconds(this.EstimatedRemainingIterationCount * this.AverageOneIterationTime.Median);

		/// <summary>
		/// Размер дерева/(Работ*Итераций)
		/// </summary>
		public double AveragedNodeToWorkIterationProportion => this.FinalIterationCount != 0 ? (double)this.TotalNodesCount / (double)(this.WorksToPlaceCount * this.FinalIterationCount) : 0;

		/// <summary>
		/// Пространство всех решений исчерпано
		/// </summary>
		public bool IsFullyExplored { get; }

		/// <summary>
		/// Узлов выбора времени с выбираемым временем\Узлов с выбираемым временем X Переходов по выбираемому времени
		/// </summary>
		public SequenceStatistic AvgTimeChoiceNodeBranchCount { get; }

		/// <summary>
		/// Переходов по выбираемой работе
		/// </summary>
		public SequenceStatistic WorkBranchCount { get; }

		/// <summary>
		/// Узлов с выбираемым временем\Всего узлов
		/// </summary>
		public int MultiChoiceNodeCount { get; }

		/// <summary>
		/// % Узлов с выбираемым временем\Всего узлов
		/// </summary>
		public double MultiChoiceNodeToAllProportion => (double)this.MultiChoiceNodeCount / this.TotalNodesCount;

		/// <summary>
		/// % Узлов с выбираемым временем\Узлов с выбираемой работой и временем
		/// </summary>
		public double TimeChoiceNodeToMultiChoiceProportion => this.FinalIterationCount != 0 ? (double)this.TimeChoiceNodeCount / this.MultiChoiceNodeCount : 0;

		/// <summary>
		/// Статистика одной итерации
		/// </summary>
		public SequenceStatistic AverageOneIterationTime { get; }

		/// <summary>
		/// Переходов по выбираемому времени
		/// </summary>
		public SequenceStatistic AvgTimeChoiceBranchCount { get; }

		/// <summary>
		/// Статистика.
		/// </summary>
		/// <param name="finalIterationCount">Итераций сделано.</param>
		/// <param name="totalNodesCount">Размер дерева решений.</param>
		/// <param name="totalIterationTime">Время на итерации.</param>
		/// <param name="worksToPlaceCount">Размещаемых работ.</param>
		/// <param name="completedRunCount">Кол выполненных итераций.</param>
		/// <param name="failRunCount">Кол не выполненных итераций.</param>
		/// <param name="isFullyExplored">Пространство решений всех решений исчерпано.</param>
		/// <param name="timeChoiceNodeCount">Узлов в выбором времени.</param>
		/// <param name="avgTimeChoiceNodeBranchCount">Статистка кол-ва переходов с выбором времени в узлах с выбором времени.</param>
		/// <param name="multiChoiceNodeCount">Кол-во узлов, с выбором работы и старт-таймов.</param>
		/// <param name="workBranchCount">Статистка кол-ва переходов в узлах с выбором работы.</param>
		/// <param name="preparationStatistic">Статистика подготовки.</param>
		/// <param name="averageOneIterationTime">Статистика времени одной итерации.</param>
		/// <param name="avgTimeChoiceBranchCount">Статистка кол-ва переходов с выбором времени.</param>
		/// <param name="estimatedTotalIterationCount">Предполагаемое итераций для исчерпания пространства решений.</param>
		public Statistic(
			int finalIterationCount,
			int totalNodesCount,
			TimeSpan totalIterationTime,
			int worksToPlaceCount,
			int completedRunCount,
			int failRunCount,
			bool isFullyExplored,
			int timeChoiceNodeCount,
			SequenceStatistic avgTimeChoiceNodeBranchCount,
			int multiChoiceNodeCount,
			SequenceStatistic workBranchCount,
			PreparationStatistic preparationStatistic,
			SequenceStatistic averageOneIterationTime,
			SequenceStatistic avgTimeChoiceBranchCount,
			int estimatedTotalIterationCount)
		{
			// Arguments are stored exactly as given, with no checks. Only the derived properties
			// (remaining iterations and time, and the node ratios) compute anything, and they
			// recompute from these values each time they are read.
			this.FinalIterationCount = finalIterationCount;
			this.TotalNodesCount = totalNodesCount;
			this.TotalIterationTime = totalIterationTime;
			this.WorksToPlaceCount = worksToPlaceCount;
			this.CompletedRunCount = completedRunCount;
			this.FailRunCount = failRunCount;
			this.IsFullyExplored = isFullyExplored;
			this.TimeChoiceNodeCount = timeChoiceNodeCount;
			this.AvgTimeChoiceNodeBranchCount = avgTimeChoiceNodeBranchCount;
			this.MultiChoiceNodeCount = multiChoiceNodeCount;
			this.WorkBranchCount = workBranchCount;
			this.PreparationStatistic = preparationStatistic;
			this.AverageOneIterationTime = averageOneIterationTime;
			this.AvgTimeChoiceBranchCount = avgTimeChoiceBranchCount;
			this.EstimatedTotalIterationCount = estimatedTotalIterationCount;
		}

		/// <summary>
		/// Builds the report one line at a time, in fixed sections: preparation, time and
		/// iterations, prediction, nodes and branches, resources, hierarchical groups, soft groups,
		/// hard groups and start-start groups, with blank lines between them. Called only through
		/// StatisticText, whose ??= style assignment stores the result so later reads reuse it.
		/// </summary>
		private string GetStatisticText()
		{
			StringBuilder statisticBuilder = new StringBuilder();


			//Preparation===========================================================================================================

			statisticBuilder.AppendLine($"Связей с диапазоном, всего: {this.PreparationStatistic.WorkAddedForRangeLinks.ValuesCount}");
			// For sequence statistics the Header goes into the label and the statistic itself is
			// interpolated through its ToString, so each such line reads as a description of the
			// columns followed by their values.
			statisticBuilder.AppendLine($"Работ добавлено для связей с диапазоном, {this.PreparationStatistic.WorkAddedForRangeLinks.Header} шт: {this.PreparationStatistic.WorkAddedForRangeLinks}");
			statisticBuilder.AppendLine($"Связей добавлено для связей с диапазоном, {this.PreparationStatistic.LinksAddedForRangeLinks.Header} шт: {this.PreparationStatistic.LinksAddedForRangeLinks}");
			statisticBuilder.AppendLine($"Заменено связей начало-конец, шт: {this.PreparationStatistic.StartToEndLinkReplacedCount}");
			statisticBuilder.AppendLine($"Заменено связей конец-конец, шт: {this.PreparationStatistic.EndToEndLinkReplacedCount}");
			statisticBuilder.AppendLine($"Работ добавлено для мягких связей конец-начало, {this.PreparationStatistic.WorksAddedForSoftEsLinks.Header} шт: {this.PreparationStatistic.WorksAddedForSoftEsLinks}");
			statisticBuilder.AppendLine($"Связей добавлено для мягких связей конец-начало, {this.PreparationStatistic.LinksAddedForSoftEsLinks.Header} шт: {this.PreparationStatistic.LinksAddedForSoftEsLinks}");
			statisticBuilder.AppendLine($"Всего связей между папками: {this.PreparationStatistic.TotalFolderToFolderLinksCount}");
			statisticBuilder.AppendLine($"Папок с ресурсами, шт: {this.PreparationStatistic.FolderWithResources}");
			statisticBuilder.AppendLine($"Работ удалено при подготовке: {this.PreparationStatistic.RemovedWorkCount}");
			statisticBuilder.AppendLine($"Работ добавлено при подготовке: {this.PreparationStatistic.AuxiliaryWorkCount}");

			// String concatenation only splits a long label across source lines; the printed line
			// has the same label-header-values shape as the others.
			statisticBuilder.AppendLine("Связей сэкономлено добавленными работами, " +
			                            $"{this.PreparationStatistic.AuxiliaryWorksLinkCountProfit.Header} шт: {this.PreparationStatistic.AuxiliaryWorksLinkCountProfit}");
			statisticBuilder.AppendLine("Связей можно сэкономить добавленными работами, " +
			                            $"{this.PreparationStatistic.IgnoredLinkCountProfit.Header}: {this.PreparationStatistic.IgnoredLinkCountProfit}");

			// Reports the count stored by the constructor, which is the same value used as the
			// work factor in AveragedNodeToWorkIterationProportion.
			statisticBuilder.AppendLine($"Работ размещено: {this.WorksToPlaceCount}");
			statisticBuilder.AppendLine();

			//Time and Iterations count===========================================================================================================

			statisticBuilder.AppendLine("Ушло времени на итерации: " + TimeFormatter.FormatTime(this.TotalIterationTime));
			// The label says milliseconds, and EstimatedRemainingIterationTime reads this
			// statistic's Median as a millisecond value, so the two must stay in the same unit.
			statisticBuilder.AppendLine($"Время одной итерации, {this.AverageOneIterationTime.Header} мс: {this.AverageOneIterationTime}");
			// FinalIterationCount comes from the state's iteration counter. It is separate from
			// the completed and failed counts below, which are counted from leaf nodes in the
			// tree.
			statisticBuilder.AppendLine($"Сделано итераций: {this.FinalIterationCount}");
			statisticBuilder.AppendLine($"Сделано успешных итераций: {this.CompletedRunCount}");
			statisticBuilder.AppendLine($"Сделано не успешных итераций: {this.FailRunCount}");
			statisticBuilder.AppendLine($"Размер дерева решений: {this.TotalNodesCount}");
			// True when the root node was marked Explored or Failed at the moment GetStatistic
			// ran.
			statisticBuilder.AppendLine($"Пространство решений исчерпано: {this.IsFullyExplored}");

			//Predicton===========================================================================================================
			statisticBuilder.AppendLine();
			// The tilde marks the value as an estimate. It is passed through unchanged from the
			// iteration prediction.
			statisticBuilder.AppendLine($"Потребуется итераций для исчерпания пространства решений, всего: ~{this.EstimatedTotalIterationCount}");

			// Fraction of the estimate already done, or 0 when the estimate is 0, so no division
			// by zero happens. For example, 300 iterations done against an estimate of 1000 gives
			// 0.3. The value is not capped, so doing more iterations than estimated yields more
			// than 1.
			var doneProportion = this.EstimatedTotalIterationCount != 0 ? 1.0 * this.FinalIterationCount / this.EstimatedTotalIterationCount : 0;
			// A proportion of 0.15 or less gets the imprecise marker. For example, 100 of 1000
			// (0.1) is flagged, while 300 of 1000 (0.3) prints with no marker.
			var imprecisely = doneProportion > 0.15 ? String.Empty : "(неточно)";
			// The P format prints the fraction as a percentage using the current culture, so 0.3
			// prints as roughly 30.00 %.
			statisticBuilder.AppendLine($"Потребуется итераций для исчерпания пространства решений, сделано{imprecisely}: ~{doneProportion:P}");

			// Unlike the done proportion, this count is clamped at zero by Math.Max. It never goes
			// negative once the real iteration count passes the estimate.
			statisticBuilder.AppendLine($"Потребуется итераций для исчерпания пространства решений, осталось: ~{this.EstimatedRemainingIterationCount}");
			// Remaining count times the median single-iteration time in milliseconds. For example,
			// 700 remaining iterations with a 12 ms median gives 8400 ms, which TimeFormatter then
			// renders.
			statisticBuilder.AppendLine("Потребуется времени для исчерпания пространства решений, осталось: ~" + TimeFormatter.FormatTime(this.EstimatedRemainingIterationTime));


			//Nodes and branches===========================================================================================================
			statisticBuilder.AppendLine();
			// A time-choice node has a selected work but no selected start time. Failed ones
			// without children are excluded, as filtered in StatisticCalculator.
			statisticBuilder.AppendLine($"Узлов выбора времени, шт: {this.TimeChoiceNodeCount}");
			statisticBuilder.AppendLine($"Узлов с выбором работы и времени, шт: {this.MultiChoiceNodeCount}");
			statisticBuilder.AppendLine($"K ветвления узлов выбора времени, {this.AvgTimeChoiceNodeBranchCount.Header}: {this.AvgTimeChoiceNodeBranchCount}");
			// This statistic mixes two kinds of input: the child counts of time-choice nodes, plus
			// a value of 1 for each node that already holds both a work and a start time.
			statisticBuilder.AppendLine($"K ветвления при выборе времени по всем узлам, {this.AvgTimeChoiceBranchCount.Header}: {this.AvgTimeChoiceBranchCount}");
			statisticBuilder.AppendLine($"K ветвления по работе, {this.WorkBranchCount.Header}: {this.WorkBranchCount}");
			statisticBuilder.AppendLine();
			// Nodes divided by works times iterations, printed with five decimals. For example,
			// 6000 nodes with 20 works and 50 iterations gives 6000 / 1000 = 6.00000. It is 0 when
			// no iterations were made.
			statisticBuilder.AppendLine($"Узлов\\(работ*итераций), в среднем, шт: {this.AveragedNodeToWorkIterationProportion:F5}");
			// Share of all stored nodes that hold both a selected work and a start time, printed
			// as a percentage.
			statisticBuilder.AppendLine($"Узлов с выбором работы и времени\\всего: {this.MultiChoiceNodeToAllProportion:P}");
			// The property guards on FinalIterationCount being nonzero and divides the time-choice
			// count by the multi-choice count.
			statisticBuilder.AppendLine($"Узлов с выбором времени\\Узлов с выбором работы и времени: {this.TimeChoiceNodeToMultiChoiceProportion:P}");

			//Resources===========================================================================================================
			statisticBuilder.AppendLine();
			statisticBuilder.AppendLine($"Ресурсов до подготовки, шт: {this.PreparationStatistic.ResourceCountBeforePreparation}");
			statisticBuilder.AppendLine($"Ресурсов после подготовки, шт: {this.PreparationStatistic.ResourceCountAfterPreparation}");
			statisticBuilder.AppendLine($"Ресурсов удалено, шт: {this.PreparationStatistic.RemovedResourceCount}");
			statisticBuilder.AppendLine($"Использований ресурсов добавлено, шт: {this.PreparationStatistic.AuxiliaryResourceUsageCount}");
			statisticBuilder.AppendLine($"Потомков у ресурса, {this.PreparationStatistic.ResourceHierarchyChildsCount.Header} шт: {this.PreparationStatistic.ResourceHierarchyChildsCount}");
			statisticBuilder.AppendLine($"Предков у ресурса, {this.PreparationStatistic.ResourceHierarchyParentsCount.Header} шт: {this.PreparationStatistic.ResourceHierarchyParentsCount}");
			// The number of values in this sequence statistic is printed as the resource count.
			// The next line prints the values themselves.
			statisticBuilder.AppendLine($"Ресурсов, имеющих более одного пути к одному предку, шт: {this.PreparationStatistic.ResourceWithParallelParentsParentsCount.ValuesCount}");
			statisticBuilder.AppendLine("Количество путей к одному предку для многопутевых ресурсов, " +
			                            $"{this.PreparationStatistic.ResourceWithParallelParentsParentsCount.Header} шт: {this.PreparationStatistic.ResourceWithParallelParentsParentsCount}");
			statisticBuilder.AppendLine("Количество дополнительных зависимостей для используемого ресурса, " +
			                            $"{this.PreparationStatistic.ResourceAdditionalUsagesCount.Header} шт: {this.PreparationStatistic.ResourceAdditionalUsagesCount}");

			//HGROUP===========================================================================================================
			statisticBuilder.AppendLine();
			statisticBuilder.AppendLine("Статистика по внутренним группам");
			statisticBuilder.AppendLine();
			// Each group's line uses the value count of its work-count sequence as the number of
			// groups. The same pattern is repeated for soft, hard and start-start groups below.
			statisticBuilder.AppendLine($"Иерархических групп, шт: {this.PreparationStatistic.HGroupWorkCount.ValuesCount}");
			statisticBuilder.AppendLine($"Работ в иерархической группе, {this.PreparationStatistic.HGroupWorkCount.Header} шт: {this.PreparationStatistic.HGroupWorkCount}");
			statisticBuilder.AppendLine($"Мягких групп в иерархической группе, {this.PreparationStatistic.HGroupSoftGroupCount.Header} шт: {this.PreparationStatistic.HGroupSoftGroupCount}");
			statisticBuilder.AppendLine($"Папок в иерархической группе, {this.PreparationStatistic.HGroupFolderCount.Header} шт: {this.PreparationStatistic.HGroupFolderCount}");
			statisticBuilder.AppendLine($"Работ в папке, {this.PreparationStatistic.HGroupFolderSize.Header} шт: {this.PreparationStatistic.HGroupFolderSize}");

			//SOFTGROUP===========================================================================================================
			statisticBuilder.AppendLine();
			// Value count of the soft-group work-count sequence, printed as the number of soft
			// groups.
			statisticBuilder.AppendLine($"Мягких групп, шт: {this.PreparationStatistic.SoftGroupWorkCount.ValuesCount}");
			statisticBuilder.AppendLine($"Работ в мягкой группе, {this.PreparationStatistic.SoftGroupWorkCount.Header} шт: {this.PreparationStatistic.SoftGroupWorkCount}");
			statisticBuilder.AppendLine("Жестких групп с учетом свободных работ в мягкой группе, " +
			                            $"{this.PreparationStatistic.SoftGroupTotalHardGroupCount.Header} шт: {this.PreparationStatistic.SoftGroupTotalHardGroupCount}");
			statisticBuilder.AppendLine($"Жестких групп в мягкой группе, {this.PreparationStatistic.SoftGroupHardGroupCount.Header} шт: {this.PreparationStatistic.SoftGroupHardGroupCount}");
			statisticBuilder.AppendLine($"Точек входа в мягкой группе, {this.PreparationStatistic.SoftGroupRootCount.Header} шт: {this.PreparationStatistic.SoftGroupRootCount}");
			statisticBuilder.AppendLine($"Свободных работ в мягкой группе, {this.PreparationStatistic.SoftGroupSingleWorkCount.Header} шт: {this.PreparationStatistic.SoftGroupSingleWorkCount}");

			//HARDGROUP===========================================================================================================
			statisticBuilder.AppendLine();
			// Value count of the hard-group work-count sequence, printed as the number of hard
			// groups.
			statisticBuilder.AppendLine($"Жестких групп ,шт: {this.PreparationStatistic.HardGroupWorkCount.ValuesCount}");
			statisticBuilder.AppendLine($"Работ в жесткой группе, {this.PreparationStatistic.HardGroupWorkCount.Header} шт: {this.PreparationStatistic.HardGroupWorkCount}");
			statisticBuilder.AppendLine($"Старт-старт групп в жесткой группе, {this.PreparationStatistic.HardGroupSsGroupCount.Header} шт: {this.PreparationStatistic.HardGroupSsGroupCount}");
			statisticBuilder.AppendLine($"Связей конец-начало в жесткой группе, {this.PreparationStatistic.HardGroupEsLinkCount.Header} шт: {this.PreparationStatistic.HardGroupEsLinkCount}");

			//SSHARDGROUP===========================================================================================================
			statisticBuilder.AppendLine();
			// Value count of the start-start work-count sequence, printed as the number of
			// start-start groups.
			statisticBuilder.AppendLine($"Старт-старт групп, шт: {this.PreparationStatistic.SsHardGroupWorkCount.ValuesCount}");
			statisticBuilder.AppendLine($"Работ в старт-старт группе, {this.PreparationStatistic.SsHardGroupWorkCount.Header} шт: {this.PreparationStatistic.SsHardGroupWorkCount}");
			statisticBuilder.AppendLine("Общих ресурсов в старт-старт группе, "+ $"{this.PreparationStatistic.SsHardGroupSharedResourcesCount.Header} шт: " + $"{this.PreparationStatistic.SsHardGroupSharedResourcesCount}");
			// The returned string is what StatisticText caches, so this method runs at most once
			// per instance through that property.
			return statisticBuilder.ToString();
		}
	}

	/// <summary>
	/// Калькулятор статистики оптимизации
	/// </summary>
	internal static class StatisticCalculator
	{
		/// <summary>
		/// Reads the search state and returns a new Statistic object. Apart from the prediction and
		/// the iteration-time statistic, which come from calculators held by the state, every count
		/// is taken straight from the node store. Stopwatch.Elapsed is read at call time, so a
		/// stopwatch that is still running gives the time up to this call.
		/// </summary>
		public static Statistic GetStatistic<T>(OptimizationState<T> state, PreparationStatistic preparationStatistic)
		{
			// The node store is indexed by an integer node index, with parallel collections Type,
			// Childs, SelectedWork and SelectedStartTime. Its Count is reported as the tree size,
			// not the number of nodes visited below.
			var nodes = state.GlobalState.AllNodes;

			// Walks from RootNodeIndex through Childs and keeps only Completed and Failed nodes,
			// which are the end points of runs. The same walk is repeated for the time-choice and
			// multi-choice selections further down.
			var allNodes =
				nodes.RootNodeIndex.FlattenMany(x => nodes.Childs[x])
					.Where(x => nodes.Type[x] == DecisionSearchTreeNodeType.Completed || nodes.Type[x] == DecisionSearchTreeNodeType.Failed).ToArray();
			// Both counts are taken from the same filtered array, so together they equal its
			// length.
			var completedRunCount = allNodes.Count(x => nodes.Type[x] == DecisionSearchTreeNodeType.Completed);
			var failRunCount = allNodes.Count(x => nodes.Type[x] == DecisionSearchTreeNodeType.Failed);
			// Only the root's own type decides full exploration. A root of Explored or Failed
			// means nothing is left to search.
			var isFullyExplored = nodes.Type[nodes.RootNodeIndex] == DecisionSearchTreeNodeType.Explored || nodes.Type[nodes.RootNodeIndex] == DecisionSearchTreeNodeType.Failed;
			// Keeps nodes with a real type (not NotFull or None) that have chosen a work but not
			// yet a start time. A second filter drops Failed nodes with no children, so dead ends
			// do not add zero-branch entries to the statistics.
			var timeChoiceNodes = nodes.RootNodeIndex.FlattenMany(x => nodes.Childs[x])
				.Where(x => nodes.Type[x] is not (DecisionSearchTreeNodeType.NotFull or DecisionSearchTreeNodeType.None)
				            && nodes.SelectedWork[x] != null && nodes.SelectedStartTime[x].HasValue == false)
				.Where(x => nodes.Type[x] != DecisionSearchTreeNodeType.Failed || nodes.Childs[x].Count > 0).ToArray();
			var timeChoiceCount = timeChoiceNodes.Length;


			// Collects one value per time-choice node, its child count. For example, nodes with 3
			// and 5 children give the values 3 and 5.
			var avgTimeChoiceChildCountCalculator = new SequenceStatisticCalculator();
			timeChoiceNodes.ForEach(x => avgTimeChoiceChildCountCalculator.Add(nodes.Childs[x].Count));
			// The same useCount and useSum flags are passed to every calculator in this method.
			var avgTimeChoiceChildCount = avgTimeChoiceChildCountCalculator.GetStatistic(useCount: false, useSum: false);
			
			// Nodes holding both a selected start time and a selected work, again excluding
			// NotFull and None types.
			var multiChoiceNodes = nodes.RootNodeIndex.FlattenMany(x => nodes.Childs[x])
				.Where(x => nodes.SelectedStartTime[x].HasValue && nodes.SelectedWork[x] != null 
				                                                && nodes.Type[x] is not (DecisionSearchTreeNodeType.NotFull or DecisionSearchTreeNodeType.None)).ToArray();
			var multiChoiceCount = multiChoiceNodes.Length;

			// Drops Completed and Failed nodes from the multi-choice set, so only nodes that can
			// still branch on the next work contribute child counts.
			var workChoiceNodes = multiChoiceNodes.Where(x => nodes.Type[x] != DecisionSearchTreeNodeType.Failed 
			                                                  && nodes.Type[x] != DecisionSearchTreeNodeType.Completed).ToArray();
			// Each remaining node adds its child count. A node with four children, for example,
			// contributes the value 4.
			var workBranch = new SequenceStatisticCalculator();
			workChoiceNodes.ForEach(x => workBranch.Add(nodes.Childs[x].Count));
			var workBranchCount = workBranch.GetStatistic(useCount: false, useSum: false);

			// Combines both node kinds into one sequence. For example, time-choice nodes with 3
			// and 5 children and four multi-choice nodes give the values 3, 5, 1, 1, 1, 1. Each
			// multi-choice node counts as one time branch because its start time is already fixed.
			var totalBranch = new SequenceStatisticCalculator();
			timeChoiceNodes.ForEach(x => totalBranch.Add(nodes.Childs[x].Count));
			multiChoiceNodes.ForEach(x => totalBranch.Add(1));
			var totalBranchCount = totalBranch.GetStatistic(useCount: false, useSum: false);

			// Argument order must match the constructor's parameter list. Several neighbouring
			// parameters are ints or SequenceStatistic, so swapping two of them would still
			// compile but put values under the wrong properties.
			return new Statistic(
				state.CurrentIterationCount,
				nodes.Count,
				state.Stopwatch.Elapsed,
				state.WorksToPlaceCount,
				completedRunCount,
				failRunCount,
				isFullyExplored,
				timeChoiceCount,
				avgTimeChoiceChildCount,
				multiChoiceCount,
				workBranchCount,
				preparationStatistic,
				state.IterationTimeCalculator.GetStatistic(useCount: false, useSum: false),
				totalBranchCount,
				state.IterationStaticticCalculator.GetTotalIterationPrediction());
		}
	}
}

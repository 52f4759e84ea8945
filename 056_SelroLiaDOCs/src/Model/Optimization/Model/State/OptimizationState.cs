/*
 * Collects the per-run state of an optimization: a stopwatch, timing and statistics calculators,
 * the shared global search state and the number of works to place. It also holds the only two
 * reassignable fields, an iteration counter starting at zero and the NeedPositioningByParentWorks
 * array.
 */
namespace SelroLia.DOCs.Model.Optimization.Model.State;

using System.Diagnostics;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.Statistic;

internal class OptimizationState<T>
{
	public readonly Stopwatch Stopwatch;
	public readonly SequenceStatisticCalculator IterationTimeCalculator = new();
	public readonly int WorksToPlaceCount;
	public readonly DecisionSearchGlobalState<T> GlobalState;
	public readonly IterationStaticticCalculator IterationStaticticCalculator;
	public int CurrentIterationCount;
	public Work[] NeedPositioningByParentWorks;

	public OptimizationState(
		int worksToPlaceCount,
		DecisionSearchGlobalState<T> globalState,
		IterationStaticticCalculator iterationStaticticCalculator,
		Work[] needPositioningByParentWorks)
	{
		// The stopwatch is created stopped; elapsed time counts only after a caller starts it.
		this.Stopwatch = new Stopwatch();
		this.WorksToPlaceCount = worksToPlaceCount;
		this.GlobalState = globalState;
		this.IterationStaticticCalculator = iterationStaticticCalculator;
		this.CurrentIterationCount = 0;
		this.NeedPositioningByParentWorks = needPositioningByParentWorks;
	}
}

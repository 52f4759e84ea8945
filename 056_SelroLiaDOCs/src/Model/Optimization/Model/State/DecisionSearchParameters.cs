/*
 * Bundles the inputs of one decision search: a target function scored over the global search
 * state, extra data of type T, user weights and limits, a minimum start time and internal limits.
 * All fields are readonly and are set once in the constructor.
 */
namespace SelroLia.DOCs.Model.Optimization.Model.State;

using System;

internal sealed class DecisionSearchParameters<T>
{
	public readonly DecisionSearchUserParameters UserParameters;
	public readonly Func<DecisionSearchGlobalState<T>, decimal> Target;
	/// <summary>
	/// The constructor never assigns this field, so it always keeps this initializer: a work's
	/// Priority cast to double, with the global state ignored.
	/// </summary>
	public readonly Func<SelroLia.DOCs.Model.Optimization.Model.Total.Work, DecisionSearchGlobalState<T>, double> WorkPriorityGetter = (x, _) => (double)x.Priority;
	public readonly T AdditionalInfo;
	public readonly DateTime MinStartTime;
	public readonly InternalDecisionSearchParameters InternalParameters;

	public DecisionSearchParameters(
		Func<DecisionSearchGlobalState<T>, decimal> target,
		T additionalInfo,
		DecisionSearchUserParameters userParameters,
		DateTime minStartTime,
		InternalDecisionSearchParameters internalParameters)
	{
		this.Target = target;
		this.AdditionalInfo = additionalInfo;
		this.UserParameters = userParameters;
		this.MinStartTime = minStartTime;
		this.InternalParameters = internalParameters;
	}
}

public sealed class DecisionSearchUserParameters
{
	public readonly double TargetWeigth;
	public readonly double ExplorationWeigth;
	public readonly double NoiseWeigth;
	public readonly int MaxWorkCountInOneNode;
	public readonly int MinProfitOfAddWorkInLink;
	public readonly double PriorityWeight;

	/// <summary>
	/// Values are stored as given, without range checks; a zero weight or a negative limit is
	/// accepted unchanged.
	/// </summary>
	public DecisionSearchUserParameters(double targetWeigth, double explorationWeigth, double noiseWeigth, int maxWorkCountInOneNode, int minProfitOfAddWorkInLink, double priorityWeight)
	{
		this.TargetWeigth = targetWeigth;
		this.ExplorationWeigth = explorationWeigth;
		this.NoiseWeigth = noiseWeigth;
		this.MaxWorkCountInOneNode = maxWorkCountInOneNode;
		this.MinProfitOfAddWorkInLink = minProfitOfAddWorkInLink;
		this.PriorityWeight = priorityWeight;
	}
}

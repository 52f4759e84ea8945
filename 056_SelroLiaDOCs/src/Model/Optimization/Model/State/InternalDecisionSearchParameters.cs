/*
 * Holds one internal search limit, a maximum time span, which is fixed at construction.
 */
namespace SelroLia.DOCs.Model.Optimization.Model.State;

using System;

internal sealed class InternalDecisionSearchParameters
{
	public readonly TimeSpan MaxSearchDelta;

	public InternalDecisionSearchParameters(TimeSpan maxSearchDelta)
	{
		this.MaxSearchDelta = maxSearchDelta;
	}
}

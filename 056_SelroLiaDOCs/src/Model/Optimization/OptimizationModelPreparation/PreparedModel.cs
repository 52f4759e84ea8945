/*
 * Holds the result of preparation for the decision search: the cloned TotalInfo, the folder-free
 * works, their fixed subset, the hierarchy link groups and the internal parameters.
 */
#nullable enable
using System.Collections.Generic;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation
{
	internal class PreparedModel
	{
		public readonly TotalInfo TotalInfo;
		public readonly IList<Work> AllWorks;
		public readonly HashSet<Work> FixedWorks;
		public readonly List<HierarchyWorkLinkGroupInfo> Groups;
		public readonly InternalDecisionSearchParameters InternalParameters;
		/// <summary>
		/// Unlike the readonly fields, this array can be reassigned after construction; it receives
		/// the first positioning array returned by folder processing.
		/// </summary>
		public Work[] NeedPositioningByParentWorks;

		public PreparedModel(TotalInfo totalInfo,
			IList<Work> allWorks,
			HashSet<Work> fixedWorks,
			List<HierarchyWorkLinkGroupInfo> groups,
			InternalDecisionSearchParameters internalParameters,
			Work[] needPositioningByParentWorks)
		{
			TotalInfo = totalInfo;
			AllWorks = allWorks;
			FixedWorks = fixedWorks;
			Groups = groups;
			InternalParameters = internalParameters;
			NeedPositioningByParentWorks = needPositioningByParentWorks;
		}
	}
}

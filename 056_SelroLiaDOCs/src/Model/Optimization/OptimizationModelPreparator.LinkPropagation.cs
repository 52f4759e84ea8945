/*
 * Reroutes folder-to-folder links through a new zero-duration work when the counts at both ends
 * make that worthwhile. It scores each distinct such link and rewires the profitable ones via the
 * master's project. Being a lazy iterator, it changes links and statistics only while the caller
 * enumerates the yielded works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Optimization.Model;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Optimization.Statistic;

namespace SelroLia.DOCs.Model.Optimization
{
	internal static partial class OptimizationModelPreparator
	{
		public static IEnumerable<Work> AddWorksForLinkPropagation(IList<Work> allWorks, PreparationStatisticCalculator statCalc,
			DecisionSearchUserParameters parameters)
		{
			var statistic = statCalc;
			// Distinct stops a link reached from several works from being processed twice.
			var linksForProcessing = allWorks.
				SelectMany(filledLink => ((Work.ILinkRequestFilter)filledLink.Get().Flat()).
					Where(complexLink => complexLink.MasterWork.IsFolder && complexLink.SlaveWork.IsFolder).Links()).
				Distinct().ToArray();

			var linksForProcessingCount = linksForProcessing.Length;
			statistic.TotalFolderToFolderLinksCount = linksForProcessingCount;

			foreach (var link in linksForProcessing)
			{
				var masterWork = link.MasterWork;
				if (link.Delay.HasValue)
				{
					// Any delayed folder-to-folder link aborts the whole enumeration partway,
					// leaving earlier rewiring in place.
					throw new Exception();
				}
				var workCountForLinkPropagationAtMaster = GetWorksCountForFlatLinkPropagation(masterWork, link.LinkType, FolderLinkDirection.FromFolder);

				var slaveWork = link.SlaveWork;
				var workCountForLinkPropagationAtSlave = GetWorksCountForFlatLinkPropagation(slaveWork, link.LinkType, FolderLinkDirection.ToFolder);

				var tryLinkCount = workCountForLinkPropagationAtMaster * workCountForLinkPropagationAtSlave;

				var fakeWorkLinesCount = workCountForLinkPropagationAtMaster + workCountForLinkPropagationAtSlave;

				// For example, 4 works at the master and 5 at the slave give 20 direct links
				// against 9 via the new work, a profit of 11.
				var linkCountProfitForAuxiliaryWork = tryLinkCount - fakeWorkLinesCount;

				if (linkCountProfitForAuxiliaryWork > parameters.MinProfitOfAddWorkInLink)
				{
					var fakeWork = new Work(TimeSpan.Zero, "Temporary work", 0, Guid.NewGuid());
					fakeWork.IsFixed = false;
					fakeWork.StartTime = masterWork.EndTime;
					masterWork.Project.AddWork(fakeWork);


					var fakeWorkLinkMaster = new WorkLink(link.LinkType, masterWork, fakeWork, null, Guid.NewGuid());
					var fakeWorkLinkSlave = new WorkLink(link.LinkType, fakeWork, slaveWork, null, Guid.NewGuid());

					// The old link is removed before the two replacements are added, so the pair
					// is never also joined directly.
					link.RemoveFromWorks();
					fakeWorkLinkMaster.AddToWorks();
					fakeWorkLinkSlave.AddToWorks();

					yield return fakeWork;

					// This runs only when the caller requests the next item after this work.
					statistic.AddLinkCountProfitForAuxiliaryWork(linkCountProfitForAuxiliaryWork);
				}
				else
				{
					statistic.AddIgnoredLinkCountProfit(linkCountProfitForAuxiliaryWork);
				}
			}
		}

		private enum FolderLinkDirection { ToFolder, FromFolder }
	}
}

/*
 * Turns links attached to folder works into links on the works inside them. If the user parameter
 * is set, folder-to-folder links are first pushed onto the contents of their slave folder. Folders
 * are then visited level by level, starting from the hierarchy roots, and each folder's flat links
 * are copied to selected child works and removed from the folder. Child folders receive copies
 * too, so a link keeps moving down as deeper levels are handled, and the top-down order is what
 * makes that cascade work.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Optimization.Statistic;

namespace SelroLia.DOCs.Model.Optimization
{
	internal static partial class OptimizationModelPreparator
	{
		static IEnumerable<Work> PropagateFoldersLinksToChildren(IList<Work> allWorks, DecisionSearchUserParameters parameters, PreparationStatisticCalculator statCalc)
		{

			// ToArray makes the iterator body run now, so folder-to-folder links are spread before
			// the level walk starts; the parameter check and the statistics calls also happen only
			// when it is enumerated.
			var withFolderLinks = AddWorksForFolderToFolderLinks(allWorks, parameters, statCalc).ToArray();

			var rootFolders = HierarchyHelper.GetRoots(allWorks.Where(x => x.IsFolder).ToArray(), x => x.Guid, x => x.Get().Child().Hierarhy().LinkedWorks()).ToList();

			// Each pass handles one level, and the next level is the child folders of the current
			// one, so the loop stops once a level has no child folders.
			while (rootFolders.Count > 0)
			{
				rootFolders.Iter(PropagateFolderLinksToChildren);

				rootFolders = rootFolders.SelectMany(x => x.Get().Child().Hierarhy().LinkedWorks()).Where(x => x.IsFolder).ToList();
			}

			return withFolderLinks;
		}

		private static IEnumerable<Work> AddWorksForFolderToFolderLinks(IList<Work> allWorks, DecisionSearchUserParameters parameters, PreparationStatisticCalculator statCalc)
		{
			if (!parameters.PartPropogateFolderToFolderLikns)
				yield break;

			// растиражируем связи между папками на внутренние работы
			var allFolders = allWorks.Where(x => x.IsFolder).ToArray();

			// Only links whose master and slave are both folders are kept, and Distinct drops a
			// link found through more than one work so it is handled once.
			var allFolderLinks = allWorks.SelectMany(x => x.Get().Flat().Links()).Where(x => allFolders.Contains(x.MasterWork) && allFolders.Contains(x.SlaveWork)).Distinct().ToArray();

			// The count is taken before any link is moved: for each folder link it sums the works
			// that the slave folder and its nested folders would receive.
			int linksCnt = allFolderLinks.Select(x => GetWorksCountForFlatLinkPropagation(x.SlaveWork, x.LinkType, GetLinkDirection(x.SlaveWork, x))).Sum();

			statCalc.OnBeforePartPropogateFolderToFolderLinks(linksCnt);

			foreach (var folderLink in allFolderLinks)
			{
				// The slave folder is the parent, so the direction is ToFolder and the copies
				// start at the master folder; they stay on the master and are spread again when
				// the walk reaches it.
				PropagateFolderLinkToChildren(folderLink.SlaveWork, folderLink);
			}

			statCalc.OnAfterPartPropogateFolderToFolderLinks(linksCnt);
		}

		private static int GetWorksCountForFlatLinkPropagation(Work folder, WorkLinkType linkType, FolderLinkDirection linkDirection)
		{
			var folderContents = folder.Get().Child().Hierarhy().LinkedWorks().ToArray();

			var nonFolders = folderContents.Where(x => !x.IsFolder).ToArray();

			// Only non-folder contents are passed, so nothing is added for folders here; nested
			// folders are counted by the recursion below.
			var thisFolderWorks = GetWorksForFlatLinkPropagation(nonFolders, linkType, linkDirection).Count;

			var childrenFolders = folderContents.Where(x => x.IsFolder).ToArray();

			var childWorksCnt = childrenFolders.Select(x => GetWorksCountForFlatLinkPropagation(x, linkType, linkDirection)).Sum();

			var result = thisFolderWorks + childWorksCnt;

			return result;
		}

		private static void PropagateFolderLinksToChildren(Work parent)
		{
			// The links are copied to an array first because each propagation removes its link
			// from the works while the loop runs.
			parent.Get().Flat().Links().ToArray().Iter(x => PropagateFolderLinkToChildren(parent, x));
		}

		private static void PropagateFolderLinkToChildren(Work parent, WorkLink link)
		{
			var folderContents = parent.Get().Child().Hierarhy().LinkedWorks().ToArray();

			var linkDirection = GetLinkDirection(parent, link);

			var nonFolders = GetWorksForFlatLinkPropagation(folderContents, link.LinkType, linkDirection);

			nonFolders.Iter(x => PropagateFolderLinkToChild(x, link, linkDirection));

			// Removing the folder's own link after the copies exist leaves only the copies, so the
			// link is not propagated a second time.
			link.RemoveFromWorks();
		}

		private static List<Work> GetWorksForFlatLinkPropagation(Work[] works, WorkLinkType linkType, FolderLinkDirection linkDirection)
		{
			var allFolderChilds = works.Where(x => x.IsFolder).ToList(); // soft linkage for them would be messy so the only things that are inputs for them we will leave like that - not expand them
			works = works.Except(allFolderChilds).ToArray(); // only non-folders now

			// Among non-folders, only the roots returned by GetRoots over soft links are chosen:
			// soft links to children for a link into the folder, soft links to parents for a link
			// out of it.
			switch (linkType)
			{
				case WorkLinkType.StartToStart:
					switch (linkDirection)
					{
						case FolderLinkDirection.ToFolder:
							var parentsCnt = HierarchyHelper.GetRoots(works, x => x.Guid, x => x.Get().Child().Flat().Soft().LinkedWorks()).ToList();

							allFolderChilds.AddRange(parentsCnt);
							break;
						case FolderLinkDirection.FromFolder:
							var childrenCnt = HierarchyHelper.GetRoots(works, x => x.Guid, x => x.Get().Parent().Flat().Soft().LinkedWorks()).ToList();

							allFolderChilds.AddRange(childrenCnt);
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					break;
				case WorkLinkType.EndToStart:
					switch (linkDirection)
					{
						case FolderLinkDirection.ToFolder:
							var parentsCnt = HierarchyHelper.GetRoots(works, x => x.Guid, x => x.Get().Child().Flat().Soft().LinkedWorks()).ToList();

							allFolderChilds.AddRange(parentsCnt);
							break;
						case FolderLinkDirection.FromFolder:
							// Unlike the other three cases, only EndToStart soft links are
							// followed here.
							var childrenCnt = HierarchyHelper.GetRoots(works, x => x.Guid, x => x.Get().Parent().Flat().Soft().Where(y=>y.LinkType == WorkLinkType.EndToStart).LinkedWorks()).ToList();

							allFolderChilds.AddRange(childrenCnt);
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return allFolderChilds;
		}

		/// <summary>
		/// A link X to F with F as slave gives ToFolder, and F to Y gives FromFolder; a link that
		/// touches neither end throws.
		/// </summary>
		private static FolderLinkDirection GetLinkDirection(Work folder, WorkLink link)
		{
			if (link.MasterWork == folder)
				return FolderLinkDirection.FromFolder;

			if (link.SlaveWork == folder)
				return FolderLinkDirection.ToFolder;

			throw new Exception();
		}

		/// <summary>
		/// ToFolder keeps the master and makes the child the slave, and FromFolder makes the child
		/// the master; type and delay are copied and a new Guid is made.
		/// </summary>
		private static void PropagateFolderLinkToChild(Work child, WorkLink link, FolderLinkDirection direction)
		{
			WorkLink newLink;
			switch (direction)
			{
				case FolderLinkDirection.ToFolder:
					newLink = new WorkLink(link.LinkType, link.MasterWork, child, link.Delay, Guid.NewGuid());
					
					break;
				case FolderLinkDirection.FromFolder:
					newLink = new WorkLink(link.LinkType, child, link.SlaveWork, link.Delay, Guid.NewGuid());
					
					break;
				default:
					throw new ArgumentOutOfRangeException("direction", direction, null);
			}

			// The caller removes the original folder link, so both the copy and the original exist
			// on the works only until that call.
			newLink.AddToWorks();
		}
	}
}

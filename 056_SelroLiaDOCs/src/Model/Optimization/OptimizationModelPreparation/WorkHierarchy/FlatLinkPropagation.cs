/*
 * Picks which plain works inside a folder a flat link to or from that folder is carried to, and
 * counts them across nested folders. The count method walks the folder's hierarchy children,
 * recursing into child folders and passing the non-folder children to the selection method. The
 * selection method keeps any folders it is given, then, by link type and direction, adds either
 * the left-most or the right-most works, both found by HierarchyHelper.GetRoots over each work's
 * soft flat links. Unknown link types or directions throw ArgumentOutOfRangeException.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.WorkHierarchy
{
	internal static class FlatLinkPropagation
	{
		public static int GetWorksCountForFlatLinkPropagation(Work folder, WorkLinkType linkType, FolderLinkDirection linkDirection)
		{
			var children = folder.Get().Child().Hierarchy().LinkedWorks().ToArray();
			var childFolders = children.Where(x => x.IsFolder).ToArray();

			// Each nested folder is counted by the same method, so the total covers every level; a
			// folder with no child folders adds 0 here.
			var childWorksCountsSum = childFolders.Select(x => GetWorksCountForFlatLinkPropagation(x, linkType, linkDirection)).Sum();

			// Only non-folders are passed, so the list holds no folders and its count is just the
			// selected works; for example, child folder counts of 3 and 1 plus 2 selected leaf
			// works give 6.
			return GetWorksForFlatLinkPropagation(children.Where(x => !x.IsFolder).ToArray(), linkType, linkDirection).Count + childWorksCountsSum;
		}

		/// <summary>
		/// Дает список работ, к которым в плоске проябгатся линки. Нужно для
		/// реализации протягивания линков работ в папку в плоских связях.
		/// </summary>
		public static List<Work> GetWorksForFlatLinkPropagation(
			Work[] works,
			WorkLinkType linkType,
			FolderLinkDirection linkDirection)
		{
			// Folders given as input are returned as they are, at the front of the list, and are
			// left out of the left-most and right-most search.
			var result = works.Where(x => x.IsFolder).ToList();

			works = works.Where(x => !x.IsFolder).ToArray().Except(result).ToArray();

			// Start-to-start uses the left-most works in both directions and end-to-end the
			// right-most in both; end-to-start uses left-most into the folder and right-most out
			// of it, and start-to-end the reverse.
			switch (linkType)
			{
				case WorkLinkType.StartToStart:
					switch (linkDirection)
					{
						case FolderLinkDirection.ToFolder:
						{
							var leftMostWorks = GetLeftMostWorks(works, WorkLinkType.EndToEnd);
							result.AddRange(leftMostWorks);
							break;
						}

						case FolderLinkDirection.FromFolder:
						{
							var leftMostWorks = GetLeftMostWorks(works, WorkLinkType.EndToEnd);
							result.AddRange(leftMostWorks);
							break;
						}

						default:
							throw new ArgumentOutOfRangeException();
					}

					break;
				case WorkLinkType.EndToStart:
					switch (linkDirection)
					{
						case FolderLinkDirection.ToFolder:
						{
							var leftMostWorks = GetLeftMostWorks(works, WorkLinkType.EndToEnd);
							result.AddRange(leftMostWorks);
							break;
						}

						case FolderLinkDirection.FromFolder:
						{
							// Right-most searches pass default(WorkLinkType) as the excluded type,
							// while every left-most search excludes EndToEnd.
							var rightMostWorks = GetRightMostWorks(works, default(WorkLinkType));
							result.AddRange(rightMostWorks);
							break;
						}

						default:
							throw new ArgumentOutOfRangeException();
					}

					break;
				case WorkLinkType.StartToEnd:
					switch (linkDirection)
					{
						case FolderLinkDirection.ToFolder:
						{
							var rightMostWorks = GetRightMostWorks(works, default(WorkLinkType));
							result.AddRange(rightMostWorks);
							break;
						}

						case FolderLinkDirection.FromFolder:
						{
							var leftMostWorks = GetLeftMostWorks(works, WorkLinkType.EndToEnd);
							result.AddRange(leftMostWorks);
							break;
						}

						default:
							throw new ArgumentOutOfRangeException();
					}

					break;
				case WorkLinkType.EndToEnd:
					switch (linkDirection)
					{
						case FolderLinkDirection.ToFolder:
						{
							var rightMostWorks = GetRightMostWorks(works, default(WorkLinkType));
							result.AddRange(rightMostWorks);
							break;
						}

						case FolderLinkDirection.FromFolder:
						{
							var rightMostWorks = GetRightMostWorks(works, default(WorkLinkType));
							result.AddRange(rightMostWorks);
							break;
						}

						default:
							throw new ArgumentOutOfRangeException();
					}

					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}

		private static List<Work> GetLeftMostWorks(IList<Work> works, params WorkLinkType[] exceptedLinkTypes)
		{
			var excepted = exceptedLinkTypes.ToHashSet();
			// For each work, the lambda gives GetRoots its linked works, keyed by Guid: children
			// over EndToStart or StartToStart links plus parents over StartToEnd or EndToEnd
			// links, minus the excluded types and with duplicate Guids dropped. With EndToEnd
			// excluded, the parent part keeps only StartToEnd links.
			var roots = HierarchyHelper.GetRoots(works,
				x => x.Guid,
				x => x.Get().Child().Flat().Soft().Where(y => y.LinkType == WorkLinkType.EndToStart || y.LinkType == WorkLinkType.StartToStart)
					.Where(y => !excepted.Contains(y.LinkType))
					.LinkedWorks()
					.Concat(x.Get()
						.Parent()
						.Flat()
						.Soft()
						.Where(y => y.LinkType == WorkLinkType.StartToEnd || y.LinkType == WorkLinkType.EndToEnd)
						.Where(y => !excepted.Contains(y.LinkType))
						.LinkedWorks())
					.Distinct(y => y.Guid));
			return roots;
		}

		private static List<Work> GetRightMostWorks(IList<Work> works, params WorkLinkType[] exceptedLinkTypes)
		{
			var excepted = exceptedLinkTypes.ToHashSet();
			// Mirrors the left-most search with parents and children swapped: parents over
			// EndToStart or StartToStart links plus children over StartToEnd or EndToEnd links,
			// minus the excluded types and with duplicate Guids dropped.
			var roots = HierarchyHelper.GetRoots(works,
				x => x.Guid,
				x => x.Get().Parent().Flat().Soft().Where(y => y.LinkType == WorkLinkType.EndToStart || y.LinkType == WorkLinkType.StartToStart)
					.Where(y => !excepted.Contains(y.LinkType))
					.LinkedWorks()
					.Concat(x.Get()
						.Child()
						.Flat()
						.Soft()
						.Where(y => y.LinkType == WorkLinkType.StartToEnd || y.LinkType == WorkLinkType.EndToEnd)
						.Where(y => !excepted.Contains(y.LinkType))
						.LinkedWorks())
					.Distinct(y => y.Guid));
			return roots;
		}
	}
}

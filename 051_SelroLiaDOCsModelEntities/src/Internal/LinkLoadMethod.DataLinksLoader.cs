/*
 * Helpers for loading linked data. GetLinkPath builds the sequence of group ids that leads to a
 * link, with swapped link groups encoded as negative ids. Create wraps a loaded link set in a
 * LinkLoadData. PostLoad and PostLoadAsync either process queued LinkLoadData items level by level
 * or hand them to an outer list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Entities.Extensions;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Entities.Internal
{
	internal static class DataLinksLoader
	{
		/// <summary>
		/// Worked examples for a link group id of 7. When not one-to-many with path [3,5], the
		/// result is [7,3,5], or [-7,3,5] if the group is swapped. For a one-to-many table with an
		/// empty path, the result is [masterGroupId]. When the owner settings belong to a link
		/// group, the result is [7, masterGroupId] and the caller's masterIds is set to null
		/// through ref.
		/// </summary>
		public static List<int> GetLinkPath(int masterGroupId, ParameterGroup linkGroup, List<int> path, bool isTableOneToMany, ref IReadOnlyCollection<int> masterIds, EntityLinkLoadSettings linkSettings)
		{
			var id = linkGroup.Id;
			if (linkGroup.Swapped)
			{
				id = -id;
			}

			// The capacity is only a size hint.
			var linkPath = new List<int>(path?.Count ?? 1);
			if (isTableOneToMany)
			{
				if (linkSettings.Owner is EntityLinkLoadSettings linkLoadSettings && linkLoadSettings.LinkGroup.IsLinkGroup)
				{
					masterIds = null;
					linkPath.Add(id);
					linkPath.Add(masterGroupId);
				}
				else if (path.IsNullOrEmpty())
				{
					linkPath.Add(masterGroupId);
				}
				else
				{
					linkPath.Add(id);
					linkPath.AddRange(path);
				}
			}
			else
			{
				linkPath.Add(id);

				if (path != null)
				{
					linkPath.AddRange(path);
				}
			}

			return linkPath;
		}

		public static void PostLoad(List<LinkLoadData> postLoadList, List<LinkLoadData> nextLoadList)
		{
			// With no outer list, loading runs here breadth-first. Each pass loads every queued
			// item, and those items may queue more into a fresh list; passes repeat until one
			// queues nothing. With an outer list, items are only appended for the caller to
			// process.
			if (nextLoadList == null)
			{
				while (postLoadList.Count > 0)
				{
					nextLoadList = new List<LinkLoadData>();
					foreach (var linkInfo in postLoadList)
					{
						linkInfo.Load(nextLoadList);
					}

					postLoadList = nextLoadList;
				}
			}
			else
			{
				nextLoadList.AddRange(postLoadList);
			}
		}

		public static async ValueTask PostLoadAsync(List<LinkLoadData> postLoadList, List<LinkLoadData> nextLoadList)
		{
			if (nextLoadList == null)
			{
				while (postLoadList.Count > 0)
				{
					nextLoadList = new List<LinkLoadData>();
					foreach (var linkInfo in postLoadList)
					{
						// Items are awaited one at a time, so loads within a pass run
						// sequentially.
						await linkInfo.LoadAsync(nextLoadList).ConfigureAwait(false);
					}

					postLoadList = nextLoadList;
				}
			}
			else
			{
				nextLoadList.AddRange(postLoadList);
			}
		}

		public static LinkLoadData Create(EntitySet linkData, IReadOnlyCollection<EntityLinkLoadSettings> childSettingsList, EntitySetCache cache, IReadOnlyCollection<int> masterIds, List<int> path, bool applyChildSettings)
		{
			if (!applyChildSettings)
			{
				childSettingsList = null;
			}

			// When the set holds more loaded entities than EntitiesCountLoaded reports, the
			// shorter constructor is used, without masterIds and path.
			if (linkData.GetLoadedEntitiesCount() > linkData.EntitiesCountLoaded)
			{
				return new LinkLoadData(linkData, childSettingsList, cache);
			}
			else
			{
				return new LinkLoadData(linkData, childSettingsList, cache, masterIds, path);
			}
		}
	}
}

/*
 * Collects identifiers per parameter group id, merging repeated additions for the same group into
 * one list.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class ParameterGroupsWithIdentifiers<TIdentifier>
	{
		/// <summary>
		/// Builds a new distinct list on each access.
		/// </summary>
		public ICollection<int> ParameterGroupIds => Groups.Select(obj => obj.GroupId).Distinct().ToList();

		/// <summary>
		/// Appends to the group's existing list or creates one, keeping duplicate identifiers;
		/// SingleOrDefault throws if the settable Groups holds two entries for one id.
		/// </summary>
		public void AddObjects(int groupId, IReadOnlyCollection<TIdentifier> objectIds)
		{
			var existingGroupObjects = Groups.SingleOrDefault(go => go.GroupId == groupId);

			if (existingGroupObjects == null)
			{
				Groups.Add(existingGroupObjects = new GroupObjects<TIdentifier>
				{
					GroupId = groupId,
					Objects = new List<TIdentifier>()
				});
			}

			existingGroupObjects.Objects.AddRange(objectIds);
		}

		public bool ContainsGroup(int groupId) => Groups.Any(group => group.GroupId == groupId);
		/// <summary>
		/// A missing group yields a fresh empty list, so adding to it does not register the group.
		/// </summary>
		public List<TIdentifier> GetGroupObjects(int groupId) => Groups.SingleOrDefault(go => go.GroupId == groupId)?.Objects ?? new List<TIdentifier>(0);

		public List<GroupObjects<TIdentifier>> Groups { get; set; } = new List<GroupObjects<TIdentifier>>();
	}
}

/*
 * Holds the parameter groups of a data model as a list and answers lookups over them by numeric
 * id, Guid, group type and link relation. Most queries are LINQ filters that return fresh lists or
 * arrays, so changing a result leaves this collection as it was. Link groups are classified by the
 * static LinkToOne and LinkToMany tests, which read MasterGroupId, SlaveGroupId and LinkType.
 * SortGroupTree reorders the list in place, and Clone copies it by calling each group's own Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data
{
	[CollectionDataContract]
	[XmlType("ParameterGroups")]
	public class ParameterGroupCollection : List<ParameterGroup>, ICloneable
	{
	    /// <summary>
	    /// Starts with room for 32 groups so that a typical model fills it without the list having
	    /// to grow.
	    /// </summary>
	    public ParameterGroupCollection()
	        : base(32)
	    {
	    }
		public ParameterGroupCollection(int capacity)
			: base(capacity)
		{
		}

		public ParameterGroupCollection(IEnumerable<ParameterGroup> groups)
			: base(groups)
		{
		}

		/// <summary>
		/// Returns the first group whose key matches, or null if none does, so with duplicate ids
		/// the earlier one wins; Contains builds on this null result.
		/// </summary>
		public ParameterGroup Find(int groupId)
		{
			return this.FirstOrDefault(g => g.Key.Id == groupId);
		}

		public ParameterGroup Find(Guid groupGuid)
		{
			return this.FirstOrDefault(g => g.Key.Guid == groupGuid);
		}

		/// <summary>
		/// The master group is the first group of type Reference; null if there is none.
		/// </summary>
		public ParameterGroup GetMasterGroup()
		{
			return this.FirstOrDefault(g => g.GroupType == ParameterGroupType.Reference);
		}

		public bool Contains(int groupId)
		{
			return Find(groupId) != null;
		}

		public bool Contains(Guid groupGuid)
		{
			return Find(groupGuid) != null;
		}

		public IEnumerable<int> GetIDs()
		{
			return this.Select(g => g.Key.Id);
		}

		/// <summary>
		/// Groups with null Parameters are skipped; ids found in several groups appear once per
		/// group.
		/// </summary>
		public List<int> GetParameters()
		{
			return this.Where(g => g.Parameters != null).SelectMany(g => g.Parameters.GetIDs()).ToList();
		}

		/// <summary>
		/// Link groups are never reported, even when their Parameters is null.
		/// </summary>
		public int[] GetGroupsWithoutParameters()
		{
			return this.Where(g => g.Parameters == null && !g.IsLink).Select(g => g.Key.Id).ToArray();
		}

		public int[] GetGroupsWithExtendedParameters()
		{
			return this.Where(g => g.SupportsExtendedParameters).Select(g => g.Key.Id).ToArray();
		}

		/// <summary>
		/// Only Reference and TableOneToMany groups are checked for missing Indexes.
		/// </summary>
		public int[] GetGroupsWithoutIndexes()
		{
			return this.Where(g => g.Indexes == null && (g.GroupType == ParameterGroupType.Reference || g.GroupType == ParameterGroupType.TableOneToMany)).Select(g => g.Key.Id).ToArray();
		}

		/// <summary>
		/// SingleOrDefault throws InvalidOperationException if two groups hold the parameter, and
		/// returns a pair with null key and value if none does; Find runs twice for each matching
		/// group.
		/// </summary>
		public KeyValuePair<ParameterGroup, ParameterInfo> FindParameter(int parameterId)
		{
			return this.Where(g => g.Parameters != null && g.Parameters.Find(parameterId) != null).Select(g => new KeyValuePair<ParameterGroup, ParameterInfo>(g, g.Parameters.Find(parameterId))).SingleOrDefault();
		}

		public List<ParameterGroup> GetOneToOneTables(int masterGroupId)
		{
			return this.Where(g => g.MasterGroupId == masterGroupId && g.GroupType == ParameterGroupType.TableOneToOne || g.GroupType == ParameterGroupType.CommonTableOneToOne).ToList();
		}

		public List<ParameterGroup> GetOneToManyTables()
		{
			return this.Where(g => g.GroupType == ParameterGroupType.TableOneToMany).ToList();
		}

		public List<ParameterGroup> GetOneToManyTables(int masterGroupId)
		{
			return this.Where(g => g.GroupType == ParameterGroupType.TableOneToMany && g.MasterGroupId == masterGroupId).ToList();
		}

		public List<ParameterGroup> GetTables()
		{
			return this.Where(g => g.IsTable).ToList();
		}

		public List<ParameterGroup> GetLinks()
		{
			return this.Where(g => g.IsLink).ToList();
		}

		public List<ParameterGroup> GetLinks(int groupId)
		{
			// Matches either end of the link and requires GroupType Link, while GetLinks() tests
			// IsLink instead.
			return this.Where(g => g.GroupType == ParameterGroupType.Link && (g.MasterGroupId == groupId || g.SlaveGroupId == groupId)).ToList();
		}

		public List<ParameterGroup> GetToOneLinks(int groupId)
		{
			return this.Where(linkGroup => LinkToOne(groupId, linkGroup)).ToList();
		}

		public List<ParameterGroup> GetToManyLinks(int groupId)
		{
			return this.Where(linkGroup => LinkToMany(groupId, linkGroup)).ToList();
		}

		public List<ParameterGroup> GetAnyReferenceLinks(int groupId)
		{
			return this.Where(g => g.MasterGroupId == groupId && g.LinkType == LinkType.AnyReference).ToList();
		}

		/// <summary>
		/// Non-link groups keep their order and all links move to the end; e.g. L1, N1, L2, N2
		/// becomes N1, N2, L1, L2.
		/// </summary>
		public void SortGroupTree()
		{
			LinkedList<ParameterGroup> sorted = new LinkedList<ParameterGroup>();
			LinkedListNode<ParameterGroup> node = null;
			foreach (ParameterGroup group in this)
			{
				if (group.IsLink)
				{
					sorted.AddLast(group);
				}
				else if (node == null)
				{
					node = sorted.AddFirst(group);
				}
				else
				{
					node = sorted.AddAfter(node, group);
				}
			}
			// The list is rebuilt only after the loop, since changing it inside the foreach would
			// throw.
			Clear();
			AddRange(sorted);
		}

		public ParameterGroupCollection Clone()
		{
			ParameterGroupCollection clone = new ParameterGroupCollection(Count);
			// The clone's capacity is set to Count, and each group is copied through its own
			// Clone.
			ForEach(group => clone.Add((ParameterGroup)group.Clone()));
			return clone;
		}

		Object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// True when the far side is "one" as seen from groupId: as master for OneToOne or
		/// ManyToOne, as slave for OneToOne or OneToMany.
		/// </summary>
		internal static Boolean LinkToOne(Int32 groupId, ParameterGroup linkGroup)
		{
			if (linkGroup.GroupType != ParameterGroupType.Link)
				return false;
			if (linkGroup.MasterGroupId == groupId && linkGroup.LinkType.OneOf(LinkType.OneToOne, LinkType.ManyToOne))
				return true;
			if (linkGroup.SlaveGroupId == groupId && linkGroup.LinkType.OneOf(LinkType.OneToOne, LinkType.OneToMany))
				return true;
			return false;
		}

		/// <summary>
		/// Mirror of LinkToOne: a OneToMany link is to-many for its master and to-one for its
		/// slave.
		/// </summary>
		internal static Boolean LinkToMany(Int32 groupId, ParameterGroup linkGroup)
		{
			if (linkGroup.GroupType != ParameterGroupType.Link)
				return false;
			if (linkGroup.MasterGroupId == groupId && linkGroup.LinkType.OneOf(LinkType.ManyToMany, LinkType.OneToMany))
				return true;
			if (linkGroup.SlaveGroupId == groupId && linkGroup.LinkType.OneOf(LinkType.ManyToMany, LinkType.ManyToOne))
				return true;
			return false;
		}
	}
}

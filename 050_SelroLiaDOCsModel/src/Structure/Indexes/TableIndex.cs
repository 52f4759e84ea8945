/*
 * Wraps a server-side table index for display: name, enabled flag, size and fragmentation. It also
 * resolves the index's GroupId to a ParameterGroup within the reference's structure. Construction
 * fails if that group cannot be found, so a constructed TableIndex always has a non-null Group.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.Model.Structure.Indexes
{
	[DebuggerDisplay("{Name}")]
	public sealed class TableIndex
	{
		private readonly Data.TableIndex _tableIndex;

		internal TableIndex(ParameterGroup referenceGroup, Data.TableIndex tableIndex)
		{
			if (referenceGroup == null)
			{
				throw new ArgumentNullException(nameof(referenceGroup));
			}

			_tableIndex = tableIndex ?? throw new ArgumentNullException(nameof(tableIndex));
			// If no group matches GroupId anywhere reachable from referenceGroup, FindGroup
			// returns null and construction throws ArgumentException naming the id.
			Group = FindGroup(referenceGroup, tableIndex.GroupId) ?? throw new ArgumentException($"GroupId {tableIndex.GroupId}");
		}

		public ParameterGroup Group { get; }

		public string Name => _tableIndex.Name;

		public bool Enable => _tableIndex.Enable;

		public long IndexSize => _tableIndex.IndexSize;

		public double Fragmentation => _tableIndex.Fragmentation;

		/// <summary>
		/// Search order, where the first match wins: the group itself, its relations, its hierarchy
		/// group and that group's relations, then each to-many table, searched recursively with the
		/// same order. Returns null when nothing matches.
		/// </summary>
		private static ParameterGroup FindGroup(ParameterGroup referenceGroup, int groupId)
		{
			if (referenceGroup.Id == groupId)
			{
				return referenceGroup;
			}

			var parameterGroup = referenceGroup.GetRelations().Find(groupId);
			if (parameterGroup != null)
			{
				return parameterGroup;
			}

			var hierarchyGroup = referenceGroup.HierarchyGroup;

			if (hierarchyGroup != null)
			{
				if (hierarchyGroup.Id == groupId)
				{
					return hierarchyGroup;
				}

				parameterGroup = hierarchyGroup.GetRelations().Find(groupId);

				if (parameterGroup != null)
				{
					return parameterGroup;
				}
			}

			// The recursion is depth-first, so a match inside an earlier to-many table wins over
			// one in a later table.
			foreach (var toManyTable in referenceGroup.GetToManyTables())
			{
				parameterGroup = FindGroup(toManyTable, groupId);
				if (parameterGroup != null)
				{
					return parameterGroup;
				}
			}

			return null;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}

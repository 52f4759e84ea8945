/*
 * Extension methods on DatabaseDiagnosticsContext that answer schema and parameter-group
 * questions, loading each cached context collection the first time it is needed. Table checks
 * compare names case-insensitively against ExistentTables. Parameter-group lookups read attributes
 * of the "Info" element in each group's XML document. Methods build on one another: a group id
 * resolves to a table name and then to an existence check, and a table name resolves to a
 * TableInfo and then to a column check. Callers need no set call order, because each method loads
 * what it reads.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers
{
	internal static class DatabaseDiagnosticsContextHelper
	{
		private const string InfoElementName = "Info";

		/// <summary>
		/// Lower-casing both sides makes the match case-insensitive, and the match is a linear scan
		/// over the cached names.
		/// </summary>
		internal static bool IsTableExist(this DatabaseDiagnosticsContext context, string tableName)
		{
			if (context.ExistentTables == null)
			{
				context.LoadExistentTables();
			}

			return context.ExistentTables.Where(x => x.ToLower().Equals(tableName.ToLower())).Any();
		}

		/// <summary>
		/// An unknown group id gives a null table name, so the result is false rather than an
		/// exception.
		/// </summary>
		internal static bool IsTableExist(this DatabaseDiagnosticsContext context, int parameterGroupId)
		{
			var parameterGroupTableName = GetTableName(context, parameterGroupId);

			return parameterGroupTableName != null && IsTableExist(context, parameterGroupTableName);
		}

		internal static bool IsTableExist(this DatabaseDiagnosticsContext context, SystemTables systemTables)
		{
			return IsTableExist(context, systemTables.EnumToString());
		}

		/// <summary>
		/// The result has three states: null when no table info is returned for the name, otherwise
		/// true or false for a case-insensitive column match.
		/// </summary>
		internal static bool? IsTableHasColumn(this DatabaseDiagnosticsContext context, string tableName, string columnName)
		{
			var tableInfo = GetTableInfo(context, tableName);

			return tableInfo?.Fields.Where(x => x.Name.ToLower().Equals(columnName.ToLower())).Any();
		}

		internal static string GetTableName(this DatabaseDiagnosticsContext context, int parameterGroupId)
		{
			if (context.ParameterGroups == null)
			{
				context.LoadParameterGroups();
			}

			// An id that is not in the cache returns null. A known group's document must contain
			// an Info element with a TableName attribute.
			if (!context.ParameterGroups.TryGetValue(parameterGroupId, out var parameterGroup))
			{
				return null;
			}

			return parameterGroup.Root.Element(InfoElementName).Attribute(ParameterGroups.TableName).Value;
		}

		internal static TableInfo GetTableInfo(this DatabaseDiagnosticsContext context, string tableName)
		{
			// LoadTableInfo is called on every request, not only when the dictionary lacks the
			// name.
			context.LoadTableInfo(tableName);

			return context.TablesInfo[tableName];
		}

		internal static XDocument GetParameterGroupObjectsKeys(this DatabaseDiagnosticsContext context, int parameterGroupId)
		{
			// The per-group cache is created on first use, and each group's keys are loaded once
			// and reused afterward.
			if (context.ParameterGroupsObjectsKeys == null)
			{
				context.ParameterGroupsObjectsKeys = new System.Collections.Generic.Dictionary<int, XDocument>();
			}

			if (!context.ParameterGroupsObjectsKeys.ContainsKey(parameterGroupId))
			{
				context.LoadParameterGroupObjectsKeys(parameterGroupId);
			}

			return context.ParameterGroupsObjectsKeys[parameterGroupId];
		}

		internal static XElement GetTopReference(this DatabaseDiagnosticsContext context, int parameterGroupId)
		{
			if (context.ParameterGroups == null)
			{
				context.LoadParameterGroups();
			}

			// This walks up the master chain until an id is not a known group, and returns the
			// last Info element found. For example, if group 5 has master 2, group 2 has master 0,
			// and 0 is unknown, the result is group 2's Info. If the starting id is unknown, the
			// result is null.
			XElement parameterGroup = null;
			while (context.ParameterGroups.ContainsKey(parameterGroupId))
			{
				parameterGroup = context.ParameterGroups[parameterGroupId].Root.Element(InfoElementName);

				parameterGroupId = Int32.Parse(parameterGroup.Attribute(ParameterGroups.MasterGroupID).Value);
			}

			return parameterGroup;
		}


		/// <summary>
		/// This wraps the single type into an array for the general overload.
		/// </summary>
		internal static System.Collections.Generic.IEnumerable<XElement> GetParameterGroups(this DatabaseDiagnosticsContext context, ParameterGroupType parameterGroupType, LinkType[] linkTypes = null, ParameterGroupHierarchyType[] hierarchyTypes = null)
		{
			return GetParameterGroups(context, new[] { parameterGroupType }, linkTypes, hierarchyTypes);
		}

		internal static System.Collections.Generic.IEnumerable<XElement> GetParameterGroups(this DatabaseDiagnosticsContext context, ParameterGroupType parameterGroupType, ParameterGroupHierarchyType hierarchyType)
		{
			return GetParameterGroups(context, parameterGroupType, null, new[] { hierarchyType });
		}

		internal static System.Collections.Generic.IEnumerable<XElement> GetParameterGroups(this DatabaseDiagnosticsContext context, ParameterGroupType[] parameterGroupTypes, LinkType[] linkTypes = null, ParameterGroupHierarchyType[] hierarchyTypes = null)
		{
			if (parameterGroupTypes == null)
			{
				throw new ArgumentNullException(nameof(parameterGroupTypes));
			}
			
			if (context.ParameterGroups == null)
			{
				context.LoadParameterGroups();
			}

			// Link-type filtering applies only when Link is requested and linkTypes is non-empty;
			// a null or empty array means no filtering. Hierarchy filtering follows the same rule
			// for Reference.
			var needsToSelectByLinkType = parameterGroupTypes.Contains(ParameterGroupType.Link) && linkTypes?.Any() == true;
			var needsToSelectByHierarchyType = parameterGroupTypes.Contains(ParameterGroupType.Reference) && hierarchyTypes?.Any() == true;

			// The query is deferred, so its parsing and filtering run when the caller enumerates
			// it. Every group's Info element must then carry Type, LinkType and HierarchyType
			// attributes that parse as integers.
			return context.ParameterGroups.Values
				.Select(x => x.Root.Element(InfoElementName))
				.Select(x => new
				{
					ParameterGroup = x,
					Type = (ParameterGroupType)Int32.Parse(x.Attribute(ParameterGroups.Type).Value),
					LinkType = (LinkType)Int32.Parse(x.Attribute(ParameterGroups.LinkType).Value),
					HierarchyType = (ParameterGroupHierarchyType)Int32.Parse(x.Attribute(ParameterGroups.HierarchyType).Value)
				})
				.Where(x =>
					parameterGroupTypes.Contains(x.Type) &&
					(!needsToSelectByLinkType || x.Type != ParameterGroupType.Link || linkTypes.Contains(x.LinkType)) &&
					(!needsToSelectByHierarchyType || x.Type != ParameterGroupType.Reference || hierarchyTypes.Contains(x.HierarchyType)))
				.Select(x => x.ParameterGroup);

		}
	}
}

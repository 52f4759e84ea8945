namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database;

	/// <summary>
	/// Builds table aliases as a kind prefix plus a group identifier. Prefixes differ per kind so
	/// aliases of different kinds built from the same identifier do not collide, e.g. group 42
	/// gives "g42" as a reference and "L42" as a link.
	/// </summary>
	internal static class AliasBuilder
	{
		private const string _groupPrefix = "g";
		private const string _linkPrefix = "L";
		private const string _linkToOnePrefix = "Lo";
		private const string _linkToManyPrefix = "Lm";
		private const string _srcPrefix = "src_";
		private const string _joinPrefix = "j";
		private const string _objectStagesPrefix = "os";
		private const string _structureTypesPrefix = "st";
		private const string _digitalStructurePrefix = "ds";
		private const string _parentPrefix = "p"; // used as prefix for parent hierarchy
		private const string _childPrefix = "c"; // used as prefix for child hierarchy
		private const string _masterPrefix = "m";
		private const string _slavePrefix = "s";
		private const string _subQueryPrefix = "sq";
		public const string DigitalStructureShortName = "DSH";

		internal static string BuildForReference(string alias)
		{
			return _groupPrefix + alias;
		}

		internal static string BuildForComplexHierarchy(string alias)
		{
			return _groupPrefix + alias;
		}

		internal static string BuildForComplexHierarchyTable(string alias)
		{
			return _groupPrefix + alias;
		}

		internal static string BuildForLink(string alias)
		{
			return _linkPrefix + alias;
		}

		internal static string BuildForTableOneToOne(string alias)
		{
			return _linkToOnePrefix + alias;
		}

		internal static string BuildForTableOneToMany(string alias)
		{
			return _linkToManyPrefix + alias;
		}

		internal static string BuildForFilterSourceGroup(string alias)
		{
			return _srcPrefix + alias;
		}

		/// <summary>
		/// Алиас для CTE Join.
		/// </summary>
		/// <param name="alias">Исходный алиас.</param>
		/// <returns>Алиас для CTE Join.</returns>
		internal static string BuildForCteJoin(string alias)
		{
			return _joinPrefix + alias;
		}

		/// <summary>
		/// Алиас для стадий объекта.
		/// </summary>
		/// <param name="group">Группа параметров объекта.</param>
		/// <returns>Алиас для группы.</returns>
		internal static string BuildForObjectStages(ParameterGroup group)
		{
			return String.Format("{0}{1}", _objectStagesPrefix, group.Key.Id);
		}

		/// <summary>
		/// Алиас для типов структуры.
		/// </summary>
		/// <param name="group">Группа параметров объекта.</param>
		/// <returns>Алиас для группы.</returns>
		internal static string BuildForStructureTypes(ParameterGroup group)
		{
			return String.Format("{0}{1}", _structureTypesPrefix, group.Key.Id);
		}

		/// <summary>
		/// Алиас для получения цифрового значения структуры.
		/// </summary>
		/// <param name="group">Иерархия, для которой алиас будет получен.</param>
		/// <returns>Алиас.</returns>
		internal static string BuildForDigitalStructure(ParameterGroup group)
		{
			return String.Format("{0}{1}", _digitalStructurePrefix, group.Key.Id);
		}

		internal static string BuildForDigitalStructure(string groupAlias)
		{
			return _digitalStructurePrefix + groupAlias;
		}

		internal static string BuildForLevelUpHierarchy(string alias)
		{
			return _parentPrefix + alias;
		}

		internal static string BuildForLevelDownHierarchy(string alias)
		{
			return _childPrefix + alias;
		}

		internal static string BuildForSubQuery(string alias)
		{
			return _subQueryPrefix + alias;
		}

		/// <summary>
		/// Keeps only the capital letters of the enum item name, so an item named "ObjectStages"
		/// gives "OS". Two items with the same capitals get the same alias.
		/// </summary>
		internal static string BuildForEnumTable<TEnum>(TEnum tableItem) where TEnum : Enum
		{
			// Заглавные буквы имени элемента перечисления.
			return String.Join(String.Empty, tableItem.EnumToString().Where(char.IsUpper));
		}

		internal static string BuildForPath(ParameterGroupsGateway groups, List<Int32> path, Int32 count)
		{
			return BuildForPath(groups, path, 0, count);
		}

		internal static string BuildForGroup(ParameterGroup group)
		{
			return BuildForGroup(group, 0);
		}

		internal static string BuildForMasterGroup(ParameterGroup group)
		{
			return _masterPrefix + BuildForGroup(group, 0);
		}

		internal static string BuildForSlaveGroup(ParameterGroup group)
		{
			return _slavePrefix + BuildForGroup(group, 0);
		}

		/// <summary>
		/// Links always get the link prefix. Table groups get "g", except one-to-many and
		/// one-to-one tables at a non-zero path position, which get "Lm" or "Lo". Any other group
		/// throws NotSupportedException.
		/// </summary>
		internal static string BuildForGroup(ParameterGroup group, Int32 groupFilterIndex)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			var groupId = group.Key.Id.ToString();

			if (group.IsLink)
				return BuildForLink(groupId);

			if (group.IsTable)
			{
				switch (group.GroupType)
				{
					// The ternary picks the same "g" prefix whichever way it goes.
					case ParameterGroupType.HierarchyTable:
						return group.HierarchyType != ParameterGroupHierarchyType.Simple
								? BuildForComplexHierarchyTable(groupId)
								: BuildForComplexHierarchy(groupId);
					// Index 0 is the start of a path, so a table group there keeps the plain "g"
					// prefix.
					case ParameterGroupType.TableOneToMany when groupFilterIndex != 0:
						return BuildForTableOneToMany(groupId);
					case ParameterGroupType.TableOneToOne when groupFilterIndex != 0:
						return BuildForTableOneToOne(groupId);
					default:
						return BuildForReference(groupId);
				}
			}

			throw new NotSupportedException($"{nameof(AliasBuilder)}.{nameof(BuildForGroup)}('{group.Caption}', {group.GroupType}, {group.HierarchyType})");
		}

		/// <summary>
		/// Joins the aliases of path[startIndex .. startIndex+count-1]. For example, path {5, -7}
		/// with count 2 gives "g5" + alias of group 7 at index 1. An empty path always throws,
		/// because startIndex must be below path.Count.
		/// </summary>
		internal static string BuildForPath(ParameterGroupsGateway groups, List<Int32> path, Int32 startIndex, Int32 count)
		{
			if (groups == null)
				throw new ArgumentNullException(nameof(groups));

			if (path == null)
				throw new ArgumentNullException(nameof(path));

			if (startIndex < 0 || startIndex >= path.Count)
				throw new InvalidOperationException($"Out of range: {startIndex} : {path.Count}");

			if (startIndex + count > path.Count)
				throw new InvalidOperationException($"Out of range: {startIndex} + {count} : {path.Count}");

			var stringBuilder = new StringBuilder();

			// The size <= path.Count check repeats the guard above, so the loop stops early rather
			// than indexing past the end.
			for (Int32 i = startIndex, size = i + count; i < size && size <= path.Count; i++)
			{
				// Path entries may be negative; only the magnitude is a group key.
				Int32 key = Math.Abs(path[i]);
				var parameterGroup = groups.GetParameterGroup(key, true);

				// Passing the path position decides the one-to-many and one-to-one prefixes in
				// BuildForGroup.
				var pathAlias = BuildForGroup(parameterGroup, i);

				stringBuilder.Append(pathAlias);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Prepares group alias and adds ordinal number to it if similar alias already registered in the query.
		/// </summary>
		/// <param name="parameterGroup">Group to build alias for.</param>
		/// <param name="selectQuery">Query where alias is to be used.</param>
		/// <returns>Group alias with ordinal postfix if required.</returns>
		internal static string BuildForGroup(ParameterGroup parameterGroup, Database.Select.SelectQueryBuilder selectQuery)
		{
			var alias = BuildForGroup(parameterGroup);
			var ordinalPostfix = CalcOrdinalPostfixForAlias(alias, selectQuery);
			return alias + ordinalPostfix;
		}

		/// <summary>
		/// Calculates ordinal postfix for alias (used to support multiple usages of same object) to support queries where primary group has several links to the same object.
		/// </summary>
		/// <param name="alias">Base alias.</param>
		/// <param name="selectQuery">Destination query where postfix is to be applied to alias.</param>
		/// <returns>Postfix with underscore delimiter to be appended to alias e.g. "_1" or "_2" etc. or string.Empty if no postfix required.</returns>
		private static string CalcOrdinalPostfixForAlias(string alias, Database.Select.SelectQueryBuilder selectQuery)
		{
			// Matching is by prefix and ignores case, so "g1" also counts joins named "g12". The
			// suffix can therefore be higher than the real number of repeats, but a new alias
			// never repeats an existing one.
			var similarJoins = selectQuery.FindJoins(x => x.Alias.ExtractAlias().StartsWith(alias, StringComparison.OrdinalIgnoreCase));
			var countExisting = similarJoins.Count;
			// The root table alias is compared exactly and with case. If it equals the alias, the
			// first join still gets "_1" even when no similar joins exist.
			var hasTableAlias = string.Equals(selectQuery.TableAlias, alias);

			if (countExisting <= 0 && !hasTableAlias)
				return string.Empty;

			return $"_{countExisting + 1}";
		}
	}
}

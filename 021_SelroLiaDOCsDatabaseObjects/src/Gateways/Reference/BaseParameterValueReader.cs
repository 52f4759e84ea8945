/*
 * Builds one SELECT over the gateway's group that fetches chosen parameter values for a single
 * object, then turns the returned row into values keyed by parameter id. GetParametersValueQuery
 * walks parameterIds and, for each readable one, adds a column, a join or a scalar subquery,
 * recording a ParameterValueReadInfo per id (null for ids it skips). The dictionary-based Read
 * must receive that same readInfo, because it assigns column ordinals by enumerating its entries.
 * Negative ids are system fields, and extended parameters are queried only when
 * GetActualExtendedParameters finds stored values for the object.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using Cache;
	using Readers;

	using Common;

	using Data;
	using Database;

	using Database.Select;
	using Database.Terms;
	using Database.Extensions;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
	using System.Linq;
	using Create = Database.Select.SelectQueryBuilder;
	using Data.Search;

	/// <summary>
	/// Считыватель значений параметров объекта и иерархической связи.
	/// </summary>
	internal static class BaseParameterValueReader
	{
		/// <summary>
		/// Формирует запрос значений параметров объекта.
		/// </summary>
		public static SelectQueryBuilder GetParametersValueQuery(ReferenceGateway gateway, int objectId, int[] parameterIds, out Dictionary<int, ParameterValueReadInfo> readInfo)
		{
			// Assigned first so the out parameter is set even when null is returned for empty
			// input.
			readInfo = null;
			if (parameterIds.IsNullOrEmpty())
				return null;

			readInfo = new Dictionary<int, ParameterValueReadInfo>(parameterIds.Length);

			var groupsGateway = new ParameterGroupsGateway(gateway);

			var parametersGateway = ParametersGatewayFactory.Create(true, gateway);
			var extendedParametersGateway = ParametersGatewayFactory.Create(false, gateway);

			var autoViewGroups = new List<ParameterGroup>();

			string objectAlias = gateway.Alias(gateway.Group);
			var query = Create.Create(gateway.Group, objectAlias, gateway.Database);

			// With objectId <= 0 the query stays unfiltered, and GetActualExtendedParameters
			// returns an empty set, so no extended parameter is read.
			if (objectId > 0)
			{
				query.WithTerm(objectAlias, SystemFields.Id, OperationType.Equal, objectId);
			}

			query.EncryptionSupported = gateway.EncryptionSupported;

			// Computed once before the loop so the existence check costs one query rather than one
			// per parameter.
			var actualExtendedParameters = GetActualExtendedParameters(gateway, groupsGateway, extendedParametersGateway, objectId, parameterIds);

			foreach (int parameterId in parameterIds)
			{
				// Zero is rejected; positive ids are regular or extended parameters, negative ids
				// are system fields.
				ArgumentsValidator.ThrowIfParameterIdIsZero(parameterId, "Parameter id from 'parameterIds'");
				if (parameterId > 0)
				{
					// Extended or aliased ids are resolved through the second gateway, all others
					// through the first.
					var parameter = ParameterInfoCache.IsExtendedOrAliasedParameter(parameterId) ? extendedParametersGateway.GetParameter(parameterId) : parametersGateway.GetParameter(parameterId);
					ArgumentsValidator.ThrowIfParameterIsNull(parameter);

					// Extended parameters carry no group of their own here, so they are read
					// against the object's group.
					int groupId = parameter.IsExtended ? gateway.Group.Key.Id : parameter.GroupId;
					var group = groupsGateway.GetParameterGroup(groupId, true, true, true);
					ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

					// Only three groups are readable: the object's own group, a Table group whose
					// master is the object's group, or a CommonTableOneToOne group.
					if (group.Key.Id != gateway.Group.Key.Id)
					{
						if (group.GroupType != ParameterGroupType.Table || group.MasterGroupId != gateway.Group.Key.Id)
						{
							if (group.GroupType != ParameterGroupType.CommonTableOneToOne)
							{
								readInfo[parameterId] = null; // Значение параметра объекта из другой группы не считывается.
								continue;
							}
						}
					}

					if (!group.Parameters.Contains(parameterId))
					{
						readInfo[parameterId] = null; // У группы не существует считываемого параметра с данным идентификатором. Значение не считывается.
						continue;
					}

					string groupAlias = gateway.Alias(group);

					if (parameter is ExtendedParameterInfo ePar)
					{
						var extenstionParametersTableName = ePar.Table.GetAlias();
						string extensionParametersTableAlias = extenstionParametersTableName.Alias(ePar);

						// An extended parameter with no stored value gets no readInfo entry at
						// all, so that id is absent from the dictionary the second Read returns.
						if (actualExtendedParameters.Contains(parameterId))
						{
							// The subquery is correlated to the current group row by Id,
							// NoOperation and UniqueRecordId, and SetTop(1) keeps it to a single
							// value per row.
							var parameterValueQuery = Create.Create(ePar.TableName, "ep", parametersGateway.Database)
								.AddField("ep", ExtendedParameters.Fields.Values.Value)
								.WithTerm("ep", ExtendedParameters.Fields.Values.GroupID, OperationType.Equal, group.Key.Id)
								.WithTerm("ep", ExtendedParameters.Fields.Values.ParameterID, OperationType.Equal, parameterId)
								.WithTerm("ep", ExtendedParameters.Fields.Values.ObjectID, OperationType.Equal, groupAlias, SystemFields.Id)
								.WithTerm("ep", ExtendedParameters.Fields.Values.NoOperation, OperationType.Equal, groupAlias, SystemFields.NoOperation)
								.WithTerm("ep", ExtendedParameters.Fields.Values.UniqueRecordId, OperationType.Equal, groupAlias, SystemFields.UniqueRecordId);
							parameterValueQuery.SetTop(1);


							query.AddFieldQuery(parameterValueQuery, extensionParametersTableAlias);
							readInfo[parameterId] = new ParameterValueReadInfo(ParameterTypeInfo.GetLanguageType(parameter.ParameterType), parameter.Nullable, group.GroupType == ParameterGroupType.Table, parameter);
						}
					}
					else
					{
						// autoViewGroups keeps each group's join from being added twice; a group
						// is recorded only when the join builder returns non-null, so a null
						// result lets the next parameter of that group try again.
						if (group.GroupType == ParameterGroupType.Table && !autoViewGroups.Contains(group))
						{
							if (SelectQueryJoinsBuilder.CreateTableOneToOneJoin(group, query, objectAlias, groupAlias, JoinType.LeftOuter) != null)
								autoViewGroups.Add(group);
						}
						else if (group.GroupType == ParameterGroupType.CommonTableOneToOne && !autoViewGroups.Contains(group))
						{
							if (SelectQueryJoinsBuilder.CreateCommonTableOneToOneJoin(group, query, objectAlias, groupAlias, JoinType.LeftOuter, gateway.Group.Key.Id) != null)
								autoViewGroups.Add(group);
						}

						query.AddField(group, parameter);
						readInfo[parameterId] = new ParameterValueReadInfo(ParameterTypeInfo.GetLanguageType(parameter.ParameterType), parameter.Nullable, group.GroupType == ParameterGroupType.Table, parameter);
					}
				}
				else
				{
					// Системный параметр
					readInfo[parameterId] = AddSystemParameter(query, gateway.Group, parameterId);
				}
			}

			return query;
		}

		/// <summary>
		/// Negates the id to get the field, e.g. parameterId -3 selects (SystemFields)3, and takes
		/// the nullability reported for that field.
		/// </summary>
		public static ParameterValueReadInfo AddSystemParameter(SelectQueryBuilder query, ParameterGroup group, int parameterId)
		{
			// Системный параметр

			var systemParameter = (SystemFields)(-parameterId);
			query.AddField(group, systemParameter);

			return new ParameterValueReadInfo(ParameterTypeInfo.GetFieldParameterType(systemParameter, out bool nullable), nullable);
		}

		/// <summary>
		/// Считывает значение параметра.
		/// </summary>
		public static DynamicData Read(SelectQueryBuilder query, ParameterValueReadInfo readInfo)
		{
			// Reads only the first column of the first row; with no row the default value from
			// readInfo is returned.
			using (DbDataReader reader = query.ExecuteReader())
			{
				return reader.Read() ? readInfo.GetValue(reader, 0) : readInfo.GetDefaultValue();
			}
		}

		public static Dictionary<int, DynamicData> Read(SelectQueryBuilder query, Dictionary<int, ParameterValueReadInfo> readInfo, int[] parameterIds)
		{
			using (DbDataReader reader = query.ExecuteReader())
			{
				// When no row exists, every readable entry receives its default value instead.
				bool exists = reader.Read();

				int index = 0;
				var values = new Dictionary<int, DynamicData>(parameterIds.Length);

				foreach (var pair in readInfo)
				{
					int id = pair.Key;
					if (pair.Value == null)
					{
						values[id] = null;
						continue;
					}

					// index advances only for non-null entries, so for entries {5: info, 7: null,
					// 9: info} id 5 reads column 0, id 7 gets null and id 9 reads column 1.
					values[id] = exists ? pair.Value.GetValue(reader, index++) : pair.Value.GetDefaultValue();
				}

				return values;
			}
		}

		/// <summary>
		/// Возвращает идентификаторы расширенных параметров, для которых у объекта есть значения.
		/// </summary>
		private static HashSet<int> GetActualExtendedParameters(ReferenceGateway gateway, ParameterGroupsGateway groupsGateway, IParametersGateway extendedParametersGateway, int objectId, int[] parameterIds)
		{
			if (objectId <= 0)
				return new HashSet<int>();

			// Groups extended ids by value table so each table is queried once.
			var tables = new Dictionary<string, List<int>>();
			foreach (var parameterId in parameterIds)
			{
				if (ParameterInfoCache.IsExtendedOrAliasedParameter(parameterId))
				{
					var extendedParameter = extendedParametersGateway.GetParameter(parameterId) as ExtendedParameterInfo;
					// Only an ExtendedParameterInfo has a table; other aliased parameters are
					// skipped.
					if (extendedParameter == null)
						continue;
					if (tables.TryGetValue(extendedParameter.TableName, out var parameters))
					{
						parameters.Add(parameterId);
					}
					else
					{
						tables.Add(extendedParameter.TableName, new List<int>(1) { parameterId });
					}
				}
			}

			if (tables.Count == 0)
				return new HashSet<int>();

			SelectQueryBuilder query = null;
			foreach (var pair in tables)
			{
				// Selects the distinct parameter ids that have values for this object in the
				// gateway's group.
				var innerQuery = Create
						.Create(gateway.Table(pair.Key), gateway.Database)
						.AddField(ExtendedParameters.Fields.Values.ParameterID)
						.WithTerm(ExtendedParameters.Fields.Values.ObjectID, OperationType.Equal, objectId)
						.WithTerm(ExtendedParameters.Fields.Values.GroupID, OperationType.Equal, gateway.Group.Key.Id)
						.WithOneOfTerm(ExtendedParameters.Fields.Values.ParameterID, pair.Value)
						.Distinct(true);
				if (query == null)
				{
					query = innerQuery;
				}
				else
				{
					// The first table's query becomes the base, and each later table's query is
					// added to it as a union.
					query.AddUnion(true).AddSelectQuery(innerQuery);
				}
			}


			// Runs the combined query and collects the returned parameter ids into a set.
			return query.ExecuteHashSet<int>();
		}
	
	}
}

/*
 * Reads parameter values of a single hierarchy link, which is the row of the gateway group's
 * hierarchy group selected by a hierarchy link id. Both methods open a database session and build
 * one query over the hierarchy group with a column per parameter. Extended parameters come through
 * an auto-view join, and negative ids become system fields through
 * BaseParameterValueReader.AddSystemParameter. The query is filtered by link id plus the gateway's
 * additional terms and handed to BaseParameterValueReader.Read. Parameters that belong to a group
 * other than the hierarchy group yield null.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using Common;
	using AccessRightsMode = SelroLia.DOCs.DatabaseObjects.AccessRightsMode;

	using Data;
	using Data.Search;

	using Database;

	using Database.Select;
	using Database.Terms;
	using Database.Extensions;
	using System.Linq;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
	using Create = Database.Select.SelectQueryBuilder;

	/// <summary>
	/// Считыватель значений параметров объекта и иерархической связи.
	/// </summary>
	internal static class HierarchyParameterValueReader
	{
		/// <summary>
		/// Считывает значение параметра иерархической связи.
		/// </summary>
		public static DynamicData GetParameterValue(ReferenceGateway gateway, int hierarchyLinkId, int parameterId)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway, nameof(gateway));
			ArgumentsValidator.ThrowIfParameterIdIsZero(parameterId);
			// The session spans both building and executing the query, so the reader runs inside
			// it.
			using (new DatabaseSession(gateway.Database))
			{
				var groupsGateway = new ParameterGroupsGateway(gateway);
				var hierarchyGroup = groupsGateway.GetHierarchyGroup(gateway.Group.Key.Id, true);
				if (hierarchyGroup is null)
				{
					// A gateway whose group has no hierarchy group cannot serve link parameters.
					throw new InvalidOperationException(nameof(hierarchyGroup));
				}

				var query = Create.Create(hierarchyGroup, gateway.Alias(hierarchyGroup), gateway.Database);
				query.EncryptionSupported = gateway.EncryptionSupported;

				ParameterValueReadInfo readInfo;

				if (parameterId > 0)
				{
					// The parameters gateway is chosen from the parameter id itself, whereas the
					// multi-value method uses one gateway for every id.
					var parameter = ParametersGatewayFactory.Create(parameterId, gateway.Database, gateway.Session).GetParameter(parameterId);
					ArgumentsValidator.ThrowIfParameterIsNull(parameter);

					// Extended parameters resolve to the hierarchy group, while others use their
					// own group; only the hierarchy group is accepted.
					var group = !parameter.IsExtended ? groupsGateway.GetParameterGroup(parameter.GroupId, true) : groupsGateway.GetParameterGroup(hierarchyGroup.Key.Id, true);
					ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
					if (group.Key.Id != hierarchyGroup.Key.Id)
					{
						return null; // Значение параметра объекта из другой группы не считывается.
					}
					if (parameter is ExtendedParameterInfo extendedParam)
					{
						// Extended values come from an auto-view join, and the field is added
						// under a generated column name with an alias built from the join alias
						// and the parameter.
						var join = AutoViewJoinBuilder.GetOrAddAutoViewJoin(null, group, query, extendedParam);
						query.AddField(join.Alias, AutoViewFieldNameGenerator.Generate(query.Database.DatabaseServer, extendedParam), DbSystemObjectsNameFactory.Alias(join.Alias, extendedParam));
					}
					else
					{

						query.AddField(group, parameter);

					}
					// Hierarchy parameters are never flagged as table-group values, so false is
					// passed.
					readInfo = new ParameterValueReadInfo(ParameterTypeInfo.GetLanguageType(parameter.ParameterType),
						 parameter.Nullable, false, parameter);
				}
				else
				{
					readInfo = BaseParameterValueReader.AddSystemParameter(query, hierarchyGroup, parameterId);
				}

				// Restricts the query to the requested link, and Top 1 leaves at most one row for
				// Read.
				query.Where.AddTerm(hierarchyGroup, SystemFields.HierarchyLinkId, "=", hierarchyLinkId);
				query.Top = 1;

				// Adds the gateway's extra terms with rights checking and deleted rows not loaded;
				// when these exclude the row, Read returns the default value.
				gateway.AddAdditionalTerms(hierarchyGroup, gateway.Alias(hierarchyGroup), query, query.Where, gateway.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.NotLoad, null);

				return BaseParameterValueReader.Read(query, readInfo);
			}
		}

		/// <summary>
		/// Считывает значения параметров иерархической связи.
		/// </summary>
		public static Dictionary<int, DynamicData> GetParameterValues(ReferenceGateway gateway, int hierarchyLinkId, int[] parameterIds)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway, nameof(gateway));
			// A null or empty id list returns null rather than an empty dictionary.
			if (parameterIds.IsNullOrEmpty())
				return null;

			using (new DatabaseSession(gateway.Database))
			{
				var groupsGateway = new ParameterGroupsGateway(gateway);
				var hierarchyGroup = groupsGateway.GetHierarchyGroup(gateway.Group.Key.Id, true);
				if (hierarchyGroup is null)
				{
					throw new InvalidOperationException(nameof(hierarchyGroup));
				}

				// A single parameters gateway serves every id in this method.
				var parametersGateway = ParametersGatewayFactory.Create(true, gateway);


				var readInfo = new Dictionary<int, ParameterValueReadInfo>(parameterIds.Length);

				var query = Create.Create(hierarchyGroup, gateway.Alias(hierarchyGroup), gateway.Database);
				query.EncryptionSupported = gateway.EncryptionSupported;

				foreach (int parameterId in parameterIds)
				{
					ArgumentsValidator.ThrowIfParameterIdIsZero(parameterId, "Parameter id from 'parameterIds'");
					if (parameterId > 0)
					{
						var parameter = parametersGateway.GetParameter(parameterId);
						ArgumentsValidator.ThrowIfParameterIsNull(parameter);

						var group = !parameter.IsExtended ? groupsGateway.GetParameterGroup(parameter.GroupId, true) : groupsGateway.GetParameterGroup(hierarchyGroup.Key.Id, true);
						ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
						if (group.Key.Id != hierarchyGroup.Key.Id)
						{
							// The null entry keeps the id in the result with a null value and
							// tells Read that it has no column.
							readInfo[parameterId] = null; // Значение параметра объекта из другой группы не считывается.
							continue;
						}

						if (parameter is ExtendedParameterInfo extendedParam)
						{
							var join = AutoViewJoinBuilder.GetOrAddAutoViewJoin(null, group, query, extendedParam);
							query.AddField(join.Alias, AutoViewFieldNameGenerator.Generate(query.Database.DatabaseServer, extendedParam), DbSystemObjectsNameFactory.Alias(join.Alias, extendedParam));
						}
						else
						{
							query.AddField(group, parameter);

						}

						// Entries are added in column order, which Read depends on to assign
						// column indexes.
						readInfo[parameterId] = new ParameterValueReadInfo(ParameterTypeInfo.GetLanguageType(parameter.ParameterType), parameter.Nullable, false, parameter);
					}
					else
					{
						readInfo[parameterId] = BaseParameterValueReader.AddSystemParameter(query, hierarchyGroup, parameterId);
					}
				}

				query.Where.AddTerm(hierarchyGroup, SystemFields.HierarchyLinkId, "=", hierarchyLinkId);
				query.Top = 1;

				gateway.AddAdditionalTerms(hierarchyGroup, gateway.Alias(hierarchyGroup), query, query.Where, gateway.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.NotLoad, null);

				// The first row, or default values when there is no row, is mapped to values keyed
				// by parameter id.
				return BaseParameterValueReader.Read(query, readInfo, parameterIds);
			}
		}

		
	}
}

/*
 * Collects, for every parameter group that supports object instances, guid and id mappings from
 * InstancesGateway and writes them into the system tables in chunked updates. Run drives a single
 * InstancesGateway through the groups, retargeting it each time, and it fills four shared maps:
 * group guids, class-group guids, parameter guids and instance-reference-to-main-class ids. Each
 * map is split into chunks of 100 and applied to every table that stores that kind of key. Groups
 * whose collection threw ArgumentNullException get their Type set to 0 at the end. ExecuteUpdate
 * rewrites one guid column through a CASE expression, while the two ExecuteMultipleFieldsUpdate
 * overloads set a second column on rows located by a first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.ServerResources.Strings;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;
using SystemTables = SelroLia.DOCs.DatabaseObjects.SystemTables;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для обновления информации о типе шаблона экземпляра объекта во всех таблицах БД,
	/// в которых содержится эта информация.
	/// </summary>
	internal sealed class UpdateInstancesInfoAction : SetupAction
	{
		/// <summary>
		/// The fixed ActionGuid identifies this action independently of its type name.
		/// </summary>
		public UpdateInstancesInfoAction()
		{
			ActionGuid = new Guid("118E96F2-487B-4097-85D8-B115316EF512");
		}

		/// <summary>
		/// Получает значение, указывающее, видимо ли действие в утилите администрирования DOCs Setup.
		/// </summary>
		public override bool Visible => false;

		/// <summary>
		/// Получает комментарий к действию, выполняемому текущим объектом, в присоединенную базу данных.
		/// </summary>
		public override string ActionComment => Texts.UpdateInstancesInfoAction;

		protected override void Run(DatabaseSession session)
		{
			var gateway = session.Database;
			// Bounds how many mappings go into one update statement.
			var chunkSize = 100;
			var parameterGroupsGateway = new ParameterGroupsGateway(gateway, DefaultSession);
			var parameterGroups = parameterGroupsGateway.GetAllParameterGroups(false, false, true).Where(x => x.SupportsObjectsInstances).ToList();
			if (parameterGroups.Count == 0)
			{
				return; // такого типа объектов нет
			}

			// мапы guid'ов ParameterGroup и идентификаторов ObjectInstancesGroup
			var parameterGroupsGuidMap = new Dictionary<Guid, Guid>(parameterGroups.Count);
			var classGroupsGuidMap = new Dictionary<Guid, Guid>(parameterGroups.Count);
			var objectInstancesIdsMap = new Dictionary<int, int>(parameterGroups.Count);
			var parametersGuidMap = new Dictionary<Guid, Guid>(parameterGroups.Count);
			var incorrectParameterGroupsGuird = new List<Guid>(4);

			InstancesGateway instancesGateway = null;
			foreach (var parameterGroup in parameterGroups)
			{
				// A single gateway is created for the first group and retargeted with
				// ChangeSourceGroup for the rest, so all groups add into the same maps.
				if (instancesGateway == null)
				{
					instancesGateway = new InstancesGateway(parameterGroup, gateway, DefaultSession);
				}
				else
				{
					instancesGateway.ChangeSourceGroup(parameterGroup);
				}

				// An ArgumentNullException only marks the group as incorrect; the loop continues
				// with the remaining groups.
				try
				{
					instancesGateway.AddUpdatedInstancesGuidData(
						parameterGroupsGuidMap,
						classGroupsGuidMap,
						objectInstancesIdsMap,
						parametersGuidMap);
				}
				catch (ArgumentNullException)
				{
					incorrectParameterGroupsGuird.Add(parameterGroup.Key.Guid);
				}
			}

			if (!parameterGroupsGuidMap.IsNullOrEmpty())
			{
				foreach (var chunk in parameterGroupsGuidMap.SplitBySegments(chunkSize))
				{
					// The same chunk is applied to the group guid in ParameterGroups and in
					// ClassGroups, so both tables receive the same old-to-new guid pairs.
					ExecuteUpdate(SystemTables.ParameterGroups, chunk, Fields.ParameterGroups.Guid);
					ExecuteUpdate(SystemTables.ClassGroups, chunk, Fields.ClassGroups.GroupGuid);
				}
			}

			if (!classGroupsGuidMap.IsNullOrEmpty())
			{
				foreach (var chunk in classGroupsGuidMap.SplitBySegments(chunkSize))
				{
					// Class guids are replaced in the class table and in the child and master link
					// columns that refer to classes.
					ExecuteUpdate(SystemTables.Classes, chunk, Fields.ParameterGroups.Guid);
					ExecuteUpdate(SystemTables.ClassChildren, chunk, Fields.ClassChildren.ChildClassGuid);
					ExecuteUpdate(SystemTables.ClassMasters, chunk, Fields.ClassMasters.MasterClassGuid);
				}
			}

			if (!parametersGuidMap.IsNullOrEmpty())
			{
				foreach (var chunk in parametersGuidMap.SplitBySegments(chunkSize))
				{
					ExecuteUpdate(SystemTables.Parameters, chunk, Fields.Parameters.Guid);
				}
			}

			if (!objectInstancesIdsMap.IsNullOrEmpty())
			{
				foreach (var chunk in objectInstancesIdsMap.SplitBySegments(chunkSize))
				{
					// Each pair sets InstanceMainClassID for the row whose InstancesReferenceID is the key.
					ExecuteMultipleFieldsUpdate(
						SystemTables.ObjectsInstances,
						chunk.Select(l => l.Key),
						Fields.ObjectsInstances.InstancesReferenceID,
						chunk.Select(l => l.Value),
						Fields.ObjectsInstances.InstanceMainClassID);
				}
			}

			if (incorrectParameterGroupsGuird.IsNullOrEmpty())
			{
				return;
			}

			// This chunk size comes from the database features rather than the fixed 100, since
			// each chunk becomes one multi-row update.
			foreach (var chunk in incorrectParameterGroupsGuird.SplitBySegments(gateway.Features.MaxRowsPerInsert))
			{
				// Each incorrect group guid is paired with the value 0 for its Type column, one 0
				// per guid in the chunk.
				ExecuteMultipleFieldsUpdate(
					SystemTables.ParameterGroups,
					chunk,
					Fields.ParameterGroups.Guid,
					Enumerable.Repeat(0, chunk.Count),
					Fields.ParameterGroups.Type);
			}
		}

		/// <summary>
		/// Builds one UPDATE whose SET is a CASE on the column: each pair maps an old value to a
		/// new one, and the ELSE branch keeps the current value. Rows whose value is not in the
		/// chunk are therefore left unchanged. An empty map issues no statement.
		/// </summary>
		private void ExecuteUpdate(SelroLia.DOCs.DatabaseObjects.SystemTables table, IReadOnlyList<KeyValuePair<Guid, Guid>> valuesMap, Enum firstField)
		{
			if (valuesMap.IsNullOrEmpty())
			{
				return;
			}

			var builder = UpdateQueryBuilder.Create(table, Database);
			var firstFieldSql = Field(firstField.EnumToString());
			CaseField caseField = CaseFieldBuilder.BuildTemplateForField(builder, firstFieldSql, string.Empty);
			foreach (var pair in valuesMap)
			{
				caseField.When(pair.Key, true)
					.Then(pair.Value);
			}

			caseField.ElseField(firstFieldSql);
			builder.SetFieldValue(firstFieldSql, caseField, ParameterTypeId.UniqueIdentifier);
			builder.ExecuteNonQuery();
		}

		/// <summary>
		/// The integer overload passes both value sequences unchanged. Both sequences must line up
		/// pairwise, the first locating the row and the second giving its new value.
		/// </summary>
		private void ExecuteMultipleFieldsUpdate(SelroLia.DOCs.DatabaseObjects.SystemTables table, IEnumerable<int> firstValues, Enum firstField, IEnumerable<int> secondValues, Enum secondField)
		{
			var (builder, firstFieldSql, secondFieldSql) = BuildExecuteMultipleFieldsUpdateQuery(table, firstField, secondField, firstValues.Count());

			builder.SetFieldValues(firstFieldSql, firstValues);
			builder.SetFieldValues(secondFieldSql, secondValues);
			builder.ExecuteNonQuery();
		}

		/// <summary>
		/// Same as the integer overload, except the guid keys are passed through Database.Escape
		/// before being added as values.
		/// </summary>
		private void ExecuteMultipleFieldsUpdate(SelroLia.DOCs.DatabaseObjects.SystemTables table, IEnumerable<Guid> firstValues, Enum firstField, IEnumerable<int> secondValues, Enum secondField)
		{
			var (builder, firstFieldSql, secondFieldSql) = BuildExecuteMultipleFieldsUpdateQuery(table, firstField, secondField, firstValues.Count());

			builder.SetFieldValues(firstFieldSql, firstValues.Select(x => Database.Escape(x)));
			builder.SetFieldValues(secondFieldSql, secondValues);
			builder.ExecuteNonQuery();
		}

		/// <summary>
		/// Prepares a multi-row update for the number of items given. The table gets an alias from
		/// AliasBuilder, and the data rows get that alias prefixed with u_. The first field is
		/// registered as the field rows are matched on, and the second field is left for the caller
		/// to fill.
		/// </summary>
		private (UpdateQueryBuilder, string, string) BuildExecuteMultipleFieldsUpdateQuery(SelroLia.DOCs.DatabaseObjects.SystemTables table, Enum firstField, Enum secondField, int itemsCount)
		{
			var tableAlias = AliasBuilder.BuildForEnumTable(table);
			var dataTableAlias = $"u_{tableAlias}";
			var builder = UpdateQueryBuilder.Create(table, Database);
			builder.TableAlias = Field(tableAlias);
			builder.UseMultipleOptions(itemsCount);
			builder.MultipleOptions.DataTableAlias = dataTableAlias;
			var firstFieldSql = Field(firstField.EnumToString());
			var secondFieldSql = Field(secondField.EnumToString());
			builder.MultipleOptions.AddUpdateOnField(firstFieldSql);

			return (builder, firstFieldSql, secondFieldSql);
		}
	}
}

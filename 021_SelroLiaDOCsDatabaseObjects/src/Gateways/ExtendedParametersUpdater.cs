/*
 * Turns changes to a reference object's extended or aliased parameter values into insert, update
 * and delete queries, which are queued on per-group builders held in a BuildersContext. Each
 * public path validates its arguments and skips groups without extended parameter support. It then
 * reads which parameters already have stored values under the object's previous version and client
 * view. Update then picks one action per parameter. Builders come from the context; missing ones
 * are created on demand only when autoAddBuilders is true, and otherwise the call queues nothing.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.Server.Common;

#endregion

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Обновление расширенных параметров справочника
	/// </summary>
	internal static class ExtendedParametersUpdater
	{
		#region Создание

		/// <summary>
		/// Обновление расширенных параметров объекта
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <param name="data">Обновляемый объект</param>
		/// <param name="oldVersion">Версия объекта до обновления данных</param>
		/// <param name="oldClientViewId">Идентификатор представления объекта на клиенте до обновления данных</param>
		/// <param name="autoAddBuilders">Вспомогательные построители запросов будут автоматически созданы, если они отсутствуют, или не будут использованы, если они присутствуют в контексте</param>
		public static void UpdateParameters(BuildersContext context, TempDataObject data, Int32 oldVersion, Int32 oldClientViewId, Boolean autoAddBuilders = false)
		{
			ArgumentsValidator.ThrowIfContextIsNull(context);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(context.ParameterGroup, nameof(context) + "." + nameof(context.ParameterGroup));
			ArgumentsValidator.ThrowIfTempDataObjectIsNull(data);

			ParameterGroup parameterGroup = context.ParameterGroup;

			// Groups without extended parameter support are skipped before any builder lookup or
			// database read.
			if (!parameterGroup.SupportsExtendedParameters)
			{
				return;
			}

			ReferenceDataObject dataObject = data.DataObject;

			Int32 groupId = dataObject.GroupId;

			// The builders below are keyed by the object's group id, while the database read uses
			// the context's group, so the two must match.
			if (parameterGroup.Key.Id != groupId)
			{
				throw new InvalidOperationException("parameterGroup.Key.Id != groupId");
			}
			
			// Any of these lookups may return null; a null builder is later created by the Process
			// methods and handed back through the ref arguments.
			var insertExtParameterValuesBuilder = context.TryGetQueriesBuilder<ExtParamValuesInsertQueriesBuilder>(groupId);
			var updateExtParameterValuesBuilder = context.TryGetQueriesBuilder<ExtParamValuesUpdateQueriesBuilder>(groupId);
			var deleteExtParameterValuesBuilder = context.TryGetQueriesBuilder<ExtParamValuesDeleteQueriesBuilder>(groupId);

			// With autoAddBuilders false, the method only adds to an already prepared context: if
			// any one of the three builders is absent, nothing is queued at all, not even
			// operations whose builder exists. With true, this check is skipped and missing
			// builders appear only when first needed.
			if (!autoAddBuilders && (updateExtParameterValuesBuilder == null || insertExtParameterValuesBuilder == null || deleteExtParameterValuesBuilder == null))
			{
				return;
			}

			// Only parameters that ParameterInfoCache reports as extended or aliased produce value
			// rows. The filter is lazy, so the cache is consulted once by Any and again by the
			// loop.
			IEnumerable<Parameter> extendedParameters = dataObject.Parameters.Where(parameter => ParameterInfoCache.IsExtendedOrAliasedParameter(parameter.ParameterId));

			if (!extendedParameters.Any())
			{
				return;
			}
		
			Int32 objectId = dataObject.Key.Id;

			Int32 newClientViewId = dataObject.ClientViewId;
			Int32 newVersion = dataObject.Version;
			
			// A single database read for this object returns, per object key, the ids of
			// parameters that currently have stored values; all of the object's parameter ids are
			// passed, not only the filtered ones.
			ObjectValuedExtendedParametersCollection objectValuedExtendedParameters = ObjectValuedExtendedParametersReader.Read(context.ReferenceGateway.Database, context.ParameterGroup, new List<Int32>() { objectId }, dataObject.Parameters.ConvertAll(parameter => parameter.ParameterId), null);

			// Stored rows are looked up under the version and client view the object had before
			// the update; the new pair is what inserts and updates will write.
			ObjectExtendedParametersKey objectExtendedParametersKey = new ObjectExtendedParametersKey(objectId, oldVersion, oldClientViewId);

			// If nothing is stored for this key, the set stays null, which Update treats the same
			// as a set lacking the parameter.
			objectValuedExtendedParameters.TryGetValue(objectExtendedParametersKey, out HashSet<Int32> objectParametersInfo);

			foreach (Parameter extendedParameter in extendedParameters)
			{
				Update(context, extendedParameter, objectParametersInfo, groupId, objectId, newVersion, newClientViewId, oldVersion, oldClientViewId,
				       ref insertExtParameterValuesBuilder, ref updateExtParameterValuesBuilder, ref deleteExtParameterValuesBuilder);
			}
		}

		/// <summary>
		/// Обновление расширенных параметров связанных объектов
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <param name="dataList">Обновляемые объекты</param>
		/// <param name="autoAddBuilders">Вспомогательные построители запросов будут автоматически созданы, если они отсутствуют, или не будут использованы, если они присутствуют в контексте</param>
		public static void UpdateParameters(BuildersContext context, IReadOnlyCollection<TempDataObject> dataList, Boolean autoAddBuilders = false)
		{
			ArgumentsValidator.ThrowIfContextIsNull(context);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(context.ParameterGroup, nameof(context) + "." + nameof(context.ParameterGroup));
			ArgumentsValidator.ThrowIfCollectionIsNull(dataList, nameof(dataList));

			ParameterGroup parameterGroup = context.ParameterGroup;

			if (!parameterGroup.SupportsExtendedParameters)
			{
				return;
			}

			// An empty list ends the call. Only the first object's group is checked against the
			// context, and its group id selects the builders for every object in the list.
			ReferenceDataObject dataObject = dataList.FirstOrDefault()?.DataObject;

			if (dataObject == null)
			{
				return;
			}

			Int32 groupId = dataObject.GroupId;

			if (parameterGroup.Key.Id != groupId)
			{
				throw new InvalidOperationException("parameterGroup.Key.Id != groupId");
			}

			var insertExtParameterValuesBuilder = context.TryGetQueriesBuilder<ExtParamValuesInsertQueriesBuilder>(groupId);
			var updateExtParameterValuesBuilder = context.TryGetQueriesBuilder<ExtParamValuesUpdateQueriesBuilder>(groupId);
			var deleteExtParameterValuesBuilder = context.TryGetQueriesBuilder<ExtParamValuesDeleteQueriesBuilder>(groupId);

			if (!autoAddBuilders && (updateExtParameterValuesBuilder == null || insertExtParameterValuesBuilder == null || deleteExtParameterValuesBuilder == null))
			{
				return;
			}

			// One pass collects, per object id, the extended parameters to write and the distinct
			// extended parameter ids, so a single database read covers the whole list.
			var (objectsParameters, parametersInfo) = FindExtendedParameters(dataList);

			if (objectsParameters.Count == 0)
			{
				return;
			}
			
			// Reads stored-value info only for objects that have at least one extended parameter,
			// limited to the collected parameter ids.
			ObjectValuedExtendedParametersCollection objectValuedExtendedParameters = ObjectValuedExtendedParametersReader.Read(context.ReferenceGateway.Database, context.ParameterGroup, objectsParameters.Keys, parametersInfo, null);
			
			foreach (KeyValuePair<Int32, (TempDataObject TempDataObject, List<Parameter> ExtendedParameters)> objectData in objectsParameters)
			{
				TempDataObject tempDataObject = objectData.Value.TempDataObject;
				
				// Both the lookup key and the written pair come from the data object's current
				// Version and ClientViewId, so here the old and new pairs are equal, unlike the
				// single-object overload, which receives the old pair from its caller.
				Int32 oldVersion = tempDataObject.DataObject.Version;
				Int32 oldClientViewId = tempDataObject.DataObject.ClientViewId;

				Int32 objectId = objectData.Key;

				Int32 newClientViewId = tempDataObject.DataObject.ClientViewId;
				Int32 newVersion = tempDataObject.DataObject.Version;

				List<Parameter> parameters = objectData.Value.ExtendedParameters;

				ObjectExtendedParametersKey objectExtendedParametersKey = new ObjectExtendedParametersKey(objectId, oldVersion, oldClientViewId);

				objectValuedExtendedParameters.TryGetValue(objectExtendedParametersKey, out HashSet<Int32> objectParametersInfo);

				foreach (Parameter extendedParameter in parameters)
				{
					Update(context, extendedParameter, objectParametersInfo, groupId, objectId, newVersion, newClientViewId, oldVersion, oldClientViewId,
					       ref insertExtParameterValuesBuilder, ref updateExtParameterValuesBuilder, ref deleteExtParameterValuesBuilder);
				}
			}
		}

		/// <summary>
		/// Returns objects keyed by DataObject.Key.Id with their extended parameters, plus each
		/// extended parameter id once, in first-seen order. Example: object 1 with parameters 5 and
		/// 7 and object 2 with parameter 5, where only 5 is extended, gives {1: [5], 2: [5]} and
		/// [5]. Objects without extended parameters are left out; entries sharing an object id keep
		/// the first TempDataObject and merge their parameters.
		/// </summary>
		private static (Dictionary<Int32, (TempDataObject TempDataObject, List<Parameter> ExtendedParameters)> objectsParameters, List<Int32> extendedParametersIds) FindExtendedParameters(IReadOnlyCollection<TempDataObject> dataList)
		{
			// Memoises the cache answer per parameter id, so each id is checked once and added to
			// the id list at most once.
			Dictionary<Int32, Boolean> parameterExtendedOrAliased = new Dictionary<Int32, Boolean>();
			Dictionary<Int32, (TempDataObject TempDataObject, List<Parameter> Parameters)> objectsParameters = new Dictionary<Int32, (TempDataObject TempDataObject,  List<Parameter> Parameters)>(dataList.Count);
			List<Int32> extendedParametersIds = new List<Int32>();

			foreach (TempDataObject tempDataObject in dataList)
			{
				foreach (Parameter parameter in tempDataObject.DataObject.Parameters)
				{
					Int32 parameterId = parameter.ParameterId;

					if (!parameterExtendedOrAliased.TryGetValue(parameterId, out Boolean isExtendedOrAliasedParameter))
					{
						isExtendedOrAliasedParameter = ParameterInfoCache.IsExtendedOrAliasedParameter(parameterId);
						parameterExtendedOrAliased.Add(parameterId, isExtendedOrAliasedParameter);

						if (isExtendedOrAliasedParameter)
						{
							extendedParametersIds.Add(parameterId);
						}
					}

					if (isExtendedOrAliasedParameter)
					{
						Int32 objectId = tempDataObject.DataObject.Key.Id;

						if (!objectsParameters.TryGetValue(objectId, out var objectData))
						{
							objectData = (TempDataObject: tempDataObject, Parameters: new List<Parameter>());
							objectsParameters.Add(objectId, objectData);
						}

						// The tuple is a copy, but its list is shared by reference, so this Add
						// changes the entry stored in the dictionary.
						objectData.Parameters.Add(parameter);
					}
				}
			}

			return (objectsParameters, extendedParametersIds);
		}

		/// <summary>
		/// Picks one action from two facts: whether a value is already stored under the old key and
		/// whether the new value is empty. Not stored and non-empty inserts; not stored and empty
		/// does nothing; stored and empty deletes the old row; stored and non-empty rewrites the
		/// old row with the new version, client view and value.
		/// </summary>
		private static void Update(BuildersContext context, Parameter extendedParameter, HashSet<Int32> objectParametersInfo, Int32 groupId, Int32 objectId, Int32 version, Int32 clientViewId,
		                           Int32 oldVersion, Int32 oldClientViewId, ref ExtParamValuesInsertQueriesBuilder insertExtParameterValuesBuilder,
		                           ref ExtParamValuesUpdateQueriesBuilder updateExtParameterValuesBuilder, ref ExtParamValuesDeleteQueriesBuilder deleteExtParameterValuesBuilder)
		{
			Object value = extendedParameter.Value;

			// Empty means null or the EscapedValue.DbNull marker; the comparison is by reference
			// because value is typed Object.
			Boolean isParameterValueEmpty = value == null || value == EscapedValue.DbNull;

			// A null set and a set without this id both count as not stored.
			if (objectParametersInfo?.Contains(extendedParameter.ParameterId) != true)
			{
				if (!isParameterValueEmpty)
				{
					ProcessInsert(context, extendedParameter, groupId, objectId, version, clientViewId, ref insertExtParameterValuesBuilder);
				}
				
				return;
			}

			if (isParameterValueEmpty)
			{
				ProcessDelete(context, extendedParameter, groupId, objectId, oldVersion, oldClientViewId, ref deleteExtParameterValuesBuilder);
				return;
			}
			
			ProcessUpdate(context, extendedParameter, groupId, objectId, version, clientViewId, oldVersion, oldClientViewId, ref updateExtParameterValuesBuilder);
		}

		private static void ProcessInsert(BuildersContext context, Parameter extendedParameter, Int32 groupId, Int32 objectId, Int32 version, Int32 clientViewId, 
		                                  ref ExtParamValuesInsertQueriesBuilder insertExtParameterValuesBuilder)
		{
			// The builder is created on first need and written back through ref, so later
			// parameters in the same loop reuse it instead of asking the context again.
			if (insertExtParameterValuesBuilder == null)
			{
				insertExtParameterValuesBuilder = context.GetOrAddQueriesBuilder<ExtParamValuesInsertQueriesBuilder>(groupId);
			}

			// New rows are written directly under the new version and client view; there is no old
			// row to address.
			insertExtParameterValuesBuilder.AddParameterValue(objectId, version, clientViewId, extendedParameter.ParameterId, extendedParameter.Value);
		}

		private static void ProcessUpdate(BuildersContext context, Parameter extendedParameter, Int32 groupId, Int32 objectId, Int32 version, Int32 clientViewId,
		                                  Int32 oldVersion, Int32 oldClientViewId, ref ExtParamValuesUpdateQueriesBuilder updateExtParameterValuesBuilder)
		{
			if (updateExtParameterValuesBuilder == null)
			{
				updateExtParameterValuesBuilder = context.GetOrAddQueriesBuilder<ExtParamValuesUpdateQueriesBuilder>(groupId);
			}

			// The row is found by the old version and client view and is rewritten with the new
			// pair and value.
			updateExtParameterValuesBuilder.UpdateParameterValue(objectId, oldVersion, oldClientViewId, extendedParameter.ParameterId, version, clientViewId, extendedParameter.Value);
		}
		
		private static void ProcessDelete(BuildersContext context, Parameter extendedParameter, Int32 groupId, Int32 objectId, Int32 oldVersion, Int32 oldClientViewId,
		                                  ref ExtParamValuesDeleteQueriesBuilder deleteExtParameterValuesBuilder)
		{
			if (deleteExtParameterValuesBuilder == null)
			{
				deleteExtParameterValuesBuilder = context.GetOrAddQueriesBuilder<ExtParamValuesDeleteQueriesBuilder>(groupId);
			}

			// Deletion addresses the row by the old version and client view only; the new pair
			// plays no part.
			deleteExtParameterValuesBuilder.DeleteParameterValue(objectId, oldVersion, oldClientViewId, extendedParameter.ParameterId);
		}

		/// <summary>
		/// Обновление версий расширенных параметров объекта
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <param name="dataObject">Обновляемый объект</param>
		/// <param name="prevVersion">Версия объекта до обновления данных</param>
		/// <param name="autoAddBuilders">Вспомогательные построители запросов будут автоматически созданы, если они отсутствуют, или не будут использованы, если они присутствуют в контексте</param>
		public static void UpdateParameterValuesVersion(BuildersContext context, TempDataObject dataObject, Int32 prevVersion, Boolean autoAddBuilders = false)
		{
			ArgumentsValidator.ThrowIfContextIsNull(context);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(context.ParameterGroup, nameof(context) + "." + nameof(context.ParameterGroup));
			ArgumentsValidator.ThrowIfTempDataObjectIsNull(dataObject);

			ParameterGroup parameterGroup = context.ParameterGroup;

			if (!parameterGroup.SupportsExtendedParameters)
			{
				return;
			}

			// Unlike UpdateParameters, this method does not compare the object's group with the
			// context's group; the object's group id alone picks the builder.
			Int32 groupId = dataObject.DataObject.GroupId;

			ExtParamValuesUpdateVersionQueriesBuilder updateExtParameterValuesVersionBuilder = context.TryGetQueriesBuilder<ExtParamValuesUpdateVersionQueriesBuilder>(groupId);

			// Without an existing builder and with autoAddBuilders false, the builder stays null
			// and the null-conditional call below queues nothing.
			if (updateExtParameterValuesVersionBuilder == null && autoAddBuilders)
			{
				updateExtParameterValuesVersionBuilder = context.GetOrAddQueriesBuilder<ExtParamValuesUpdateVersionQueriesBuilder>(groupId);
			}

			// Queues the change with prevVersion as the old version and the TempDataObject's own
			// Version and ClientViewId as the new values.
			updateExtParameterValuesVersionBuilder?.UpdateParameterValuesVersion(dataObject.DataObject.Key.Id, prevVersion, dataObject.Version, dataObject.ClientViewId);
		}

		#endregion
	}
}

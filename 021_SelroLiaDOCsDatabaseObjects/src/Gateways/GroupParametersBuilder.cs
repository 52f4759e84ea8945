using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace SelroLia.DOCs.DatabaseObjects.Gateways;

using Common.Extensions;

using DatabaseObjects.Cache;

using Data;

/// <summary>
/// Builds a map from group Id to the extended parameters that the group should hold. Each parameter
/// is cloned once for every group that links to it without an alias. Aliased parameters are copied
/// in as well, and at the end the map is cut down to the requested groups.
/// </summary>
internal static class GroupParametersBuilder
{
	/// <summary>
	/// An empty or null parameter set returns an empty map and never touches the database. A null
	/// groups sequence is only enumerated after parameters have been added, so on that path it
	/// fails late.
	/// </summary>
	internal static Dictionary<int, ParameterInfoCollection> Build(
		Gateway gateway,
		ParameterInfoCollection? extendedParameters,
		IEnumerable<int> groups)
	{
		// The gateway is checked before the empty-input early return, so a null gateway throws
		// even when there is nothing to build.
		if (gateway is null)
			throw new ArgumentNullException(nameof(gateway));

		var allGroupsParameters = new Dictionary<int, ParameterInfoCollection>();

		// Any() walks the collection once. Returning early here skips creating
		// ParameterGroupsGateway.
		if (extendedParameters is null || !extendedParameters.Any())
			return allGroupsParameters;

		var parameterGroupsGateway = new ParameterGroupsGateway(gateway);

		// This cache maps a group Id to its default values storage Id. It is shared across all
		// parameters, so each group is queried from the database at most once per Build call.
		var groupsValueStorageIds = new Dictionary<int, int>();
		foreach (var par in extendedParameters)
		{
			// The check runs before the cast below. A non-extended parameter therefore raises the
			// check's own error instead of an InvalidCastException.
			ExtendedParameterInfoValidator.ThrowIfNotExtendedParameter(par);
			AddExtendedParameter(
				allGroupsParameters,
				(ExtendedParameterInfo)par,
				parameterGroupsGateway,
				groupsValueStorageIds);
		}

		// Выбираем из полученных групп только те, которые необходимо загружать - с учетом псевдонимов
		var groupToRemove = allGroupsParameters.Keys.ToArray().Except(groups);

		// Groups that were filled only as alias targets are dropped here too, unless they appear
		// in groups. For example, if the keys are {5, 7} and groups is {5}, group 7 is removed.
		foreach (var groupId in groupToRemove)
			allGroupsParameters.Remove(groupId);

		return allGroupsParameters;
	}

	/// <summary>
	/// Добавляет расширенный параметр во все группы, которые на него ссылаются:
	/// добавляет представление параметра по умолчанию, псевдонимы, копирует в группу с псевдонимом и т.д.
	/// </summary>
	/// <param name="allGroupsParameters"></param>
	/// <param name="parameter"></param>
	/// <param name="parameterGroupsGateway"></param>
	/// <param name="groupsValueStorageIds">Словарь "Id группы-Id значения представления по умолчанию".</param>
	private static void AddExtendedParameter(
		Dictionary<int, ParameterInfoCollection> allGroupsParameters,
		ExtendedParameterInfo parameter,
		ParameterGroupsGateway parameterGroupsGateway,
		Dictionary<int, int> groupsValueStorageIds)
	{
		// Only links with an empty alias count as direct membership. Distinct keeps a group from
		// being requested twice in the same database query.
		var linkedReferences = parameter.Aliases
			.Where(linkedReference => string.IsNullOrEmpty(linkedReference.Alias))
			.Select(linkedReference => linkedReference.GroupId)
			.Distinct()
			.ToList();

		// Only groups that are not yet in the cache are fetched. An empty list skips the database
		// call entirely.
		var groupIds = linkedReferences.FindAll(groupId => !groupsValueStorageIds.ContainsKey(groupId));
		if (groupIds.Count != 0)
		{
			// Only access and save settings are loaded, because the code reads nothing else from
			// these groups beyond their storage.
			var groups = parameterGroupsGateway.GetParameterGroups(
				groupIds,
				false);


			// Необходимо сохранить идентификатор представления параметра по умолчанию в группе расширенного параметра -
			// как иначе организовать загрузку нужного представления?
			groups.ForEach(group => groupsValueStorageIds[group.Key.Id] =
				group.ExtendedParametersStorage?.Key?.Id ??
				ExtendedParametersStorage.DefaultValuesStorage.Key.Id);
		}

		// The direct-link filter is repeated here without Distinct. Duplicate links to the same
		// group therefore add duplicate clones to that group.
		foreach (var linkedReference in parameter.Aliases.Where(linkedReference => string.IsNullOrEmpty(linkedReference.Alias)))
		{
			// добавляем расширенный параметр в группу, Id которой указан в ссылке (псевдоним параметра отсутствует).
			var extendedParameter = CreateExtendedParameterClone(parameter, linkedReference, groupsValueStorageIds);
			// The clone is added before its aliases are processed. Alias copying needs the clone
			// only for its Aliases, not for its membership in the map.
			AddExtendedParameterToGroup(allGroupsParameters, extendedParameter);

			// Для каждого псевдонима с определенным Id группы копируем псевдоним в параметр из группы, Id которой указан в псевдониме
			AddExtendedParameterAliases(allGroupsParameters, extendedParameter, linkedReferences);
		}
	}

	/// <summary>
	/// Cоздает копию расширенного параметра, изменяет GroupId, ValuesStorageId (представление
	/// параметра по умолчанию - для таблицы).
	/// </summary>
	/// <param name="parameter"></param>
	/// <param name="linkedReference">Ссылка на расширенный параметр: Id группы и псевдоним</param>
	/// <param name="groupsValueStorageIds"></param>
	private static ExtendedParameterInfo CreateExtendedParameterClone(
		ExtendedParameterInfo parameter,
		ExtendedParameterReferenceLink linkedReference,
		Dictionary<int, int> groupsValueStorageIds)
	{
		// Clone() has to return an ExtendedParameterInfo. Any other type throws, and the message
		// holds only the type name.
		var extendedParameter = (parameter.Clone() as ExtendedParameterInfo) ?? throw new InvalidOperationException(nameof(ExtendedParameterInfo));
		// Each clone takes the group of its own link, so one source parameter ends up as a
		// separate object in every linked group.
		extendedParameter.GroupId = linkedReference.GroupId;

		// If a group was requested but came back without a row, there is no cache entry and the
		// clone keeps the ValuesStorageId it was cloned with.
		if (groupsValueStorageIds.TryGetValue(linkedReference.GroupId, out var valuesStorageId))
			extendedParameter.ValuesStorageId = valuesStorageId;

		return extendedParameter;
	}


	/// <summary>
	/// Creates the group's collection on first use. Duplicate parameters are not filtered out here.
	/// </summary>
	private static void AddExtendedParameterToGroup(
		Dictionary<int, ParameterInfoCollection> allGroupsParameters,
		ExtendedParameterInfo parameter)
	{
		allGroupsParameters.GetOrAdd(
			parameter.GroupId,
			static () => new ParameterInfoCollection())
			.Add(parameter);
	}

	/// <summary>
	/// Копирует псевдонимы расширенного параметра в группы с индексом, указанным в псевдониме
	/// </summary>
	/// <param name="allGroupsParameters"></param>
	/// <param name="parameter"></param>
	/// <param name="linkedReferences"></param>
	private static void AddExtendedParameterAliases(
		Dictionary<int, ParameterInfoCollection> allGroupsParameters,
		ExtendedParameterInfo parameter,
		List<int> linkedReferences)
	{
		// Returns early for parameters with no alias so that the list scan below is skipped.
		if (!parameter.HasAnyAlias)
			return;

		// An alias is applied only to a group where the same parameter is also directly linked
		// with an empty alias. Aliases that point to any other group are ignored.
		foreach (var referenceLink in parameter.Aliases.FindAll(referenceLink =>
			linkedReferences.Contains(referenceLink.GroupId) && !string.IsNullOrEmpty(referenceLink.Alias)))
		{
			// The aliased definition comes from the global cache by the link key, not from the
			// clone. Links missing from the cache, or cached as another type, are skipped.
			var aliasedParameter = ParameterInfoCache.Find(referenceLink.Key.Id) as AliasedParameterInfo;

			if (aliasedParameter is null)
				continue;

			var aliasParameters = allGroupsParameters.GetOrAdd(
				referenceLink.GroupId,
				static () => new ParameterInfoCollection());

			// The key comparison prevents the same aliased parameter from being added twice to a
			// group. This can happen because the loop runs once for each direct link.
			if (aliasParameters.Exists(par => aliasedParameter.Key.Equals(par.Key)))
				continue;

			aliasParameters.Add(aliasedParameter);
		}
	}
}

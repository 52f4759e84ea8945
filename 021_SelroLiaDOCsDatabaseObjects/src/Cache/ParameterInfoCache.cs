/*
 * Caches parameter descriptions in memory and loads them from the database on a miss. Standard,
 * generated and extended parameters each have their own id-keyed dictionary, and `_allParameters`
 * holds all of them together. Extended entries also have a Guid index and an alias-to-master map,
 * and alias entries sit in the extended dictionary next to their masters. `Find` looks in the
 * dictionaries under the read lock, then calls the gateways and `Add`, which takes the write lock.
 * Alias reference links are read as a whole table and reloaded at most every ten minutes when a
 * lookup misses. Ids and Guids can also be marked as deleted; this set is separate from the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// Кэш информации о параметрах.
	/// </summary>
	internal static class ParameterInfoCache
	{
		/// <summary>
		/// Recursion support lets the batch `Add` and `Remove` call helpers that take this lock
		/// again on the same thread.
		/// </summary>
		private readonly static ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		/// <summary>
		/// Every cached parameter of any kind, by id. Each add helper writes both its own
		/// dictionary and this one, and each remove helper deletes from both, so id lookups and
		/// miss checks need only this dictionary.
		/// </summary>
		private readonly static ConcurrentDictionary<int, ParameterInfo> _allParameters = new ConcurrentDictionary<int, ParameterInfo>();
		private readonly static ConcurrentDictionary<int, ParameterInfo> _parameters = new ConcurrentDictionary<int, ParameterInfo>();
		private readonly static ConcurrentDictionary<int, GeneratedParameterInfo> _genParameters = new ConcurrentDictionary<int, GeneratedParameterInfo>();
		private readonly static ConcurrentDictionary<int, ExtendedParameterInfo> _extParameters = new ConcurrentDictionary<int, ExtendedParameterInfo>();
		private static ConcurrentDictionary<int, ExtendedParameterInfo> ExtParametersCache => _extParameters;
		/// <summary>
		/// Guid to id for extended and alias entries, so a Guid lookup avoids a scan of
		/// `ExtParametersCache`.
		/// </summary>
		private readonly static ConcurrentDictionary<Guid, int> _extParametersGuids = new ConcurrentDictionary<Guid, int>();
		/// <summary>
		/// Alias entry id to master attribute id. A key here marks an entry of `ExtParametersCache`
		/// as an alias, which is how `IsExtendedParameter` and `IsAliasedParameter` tell the two
		/// apart.
		/// </summary>
		private readonly static ConcurrentDictionary<int, int> _extParametersAliases = new ConcurrentDictionary<int, int>();

		/// <summary>
		/// Alias links from the aliases table, by id and by Guid; `LoadAliases` replaces both
		/// dictionaries as a whole.
		/// </summary>
		private readonly static ConcurrentDictionary<int, ExtendedParameterReferenceLink> _aliases = new ConcurrentDictionary<int, ExtendedParameterReferenceLink>();
		private readonly static ConcurrentDictionary<Guid, ExtendedParameterReferenceLink> _aliasesGuids = new ConcurrentDictionary<Guid, ExtendedParameterReferenceLink>();
		/// <summary>
		/// `MinValue` means the alias table has not been loaded, or was cleared.
		/// </summary>
		private static DateTime _aliasesLoadDateTime = DateTime.MinValue;
		/// <summary>
		/// Within this span of the last load, a missing alias is reported as null without reading
		/// the table again.
		/// </summary>
		private readonly static TimeSpan _aliasesCacheMaxLifeTime = TimeSpan.FromMinutes(10);

		/// <summary>
		/// This class never reads or changes this flag; it starts as true.
		/// </summary>
		public static bool IsValid
		{
			get;
			set;
		} = true;

		public static bool AliasesCacheLoaded => _aliasesLoadDateTime != DateTime.MinValue;

		#region Работа с параметрами

		#region Работа с кэшом

		/// <summary>
		/// Always yields the single storage id 0.
		/// </summary>
		public static IEnumerable<Int32> GetValueStoragesIds()
		{
			return new[] { 0 };
		}

		public static ParameterInfoCollection GetParameters(IEnumerable<Int32> ids)
		{
			// Uses the real count when `ids` is an `IReadOnlyCollection`, such as an array or
			// List; otherwise it starts at 8. For example, a List of 3 ids gives capacity 3.
			var capacity = (ids as IReadOnlyCollection<Int32>)?.Count ?? 8;
			var result = new ParameterInfoCollection(capacity);

			using (new ReadLockSlimHelper(_lock))
			{
				// Ids not in the cache are skipped without a database load, so the result can be
				// shorter than `ids`. Order follows `ids`, and a repeated id is added twice.
				foreach (var id in ids)
				{
					if (_allParameters.TryGetValue(id, out var parameter))
					{
						result.Add(parameter);
					}
				}
			}

			return result;
		}

		public static ParameterInfoCollection GetParameters(IEnumerable<Guid> guids)
		{
			// Materialised once so the input is not enumerated again for each cached item.
			var guidsList = guids.ToList();

			using (new ReadLockSlimHelper(_lock))
			{
				var result = new ParameterInfoCollection(guidsList.Count);

				// Every dictionary is scanned instead of looked up, so results come grouped by
				// kind (standard, generated, extended) rather than in input order. Alias entries
				// in `ExtParametersCache` are included.
				foreach (var item in _parameters)
				{
					if (guidsList.Contains(item.Value.Key.Guid))
					{
						result.Add(item.Value);
					}
				}

				foreach (var item in _genParameters)
				{
					if (guidsList.Contains(item.Value.Key.Guid))
					{
						result.Add(item.Value);
					}
				}

				foreach (var item in ExtParametersCache)
				{
					if (guidsList.Contains(item.Value.Key.Guid))
					{
						result.Add(item.Value);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Возвращает отсутствующие в кешэ параметры.
		/// </summary>
		/// <param name="ids">Идентификаторы интересующих нас параметров.</param>
		/// <returns></returns>
		public static List<Int32> GetParametersNotInCache(IEnumerable<Int32> ids)
		{
			// Stays null until the first missing id, so the caller gets null, not an empty list,
			// when `ids` is empty or fully cached.
			List<Int32> parametersIds = null;
			using (new ReadLockSlimHelper(_lock))
			{
				foreach (var parameterId in ids)
				{
					// Ids of 0 or below are never reported; negative ids are system parameters,
					// which `IsStandardOrSystemParameter` treats as always present.
					if (parameterId > 0 && !_allParameters.ContainsKey(parameterId))
					{
						if (parametersIds == null)
							parametersIds = new List<Int32>();

						parametersIds.Add(parameterId);
					}
				}
			}

			return parametersIds;
		}

		public static IReadOnlyCollection<Guid> GetParametersNotInCache(IEnumerable<Guid> guids)
		{
			using (new ReadLockSlimHelper(_lock))
			{
				// These lazy sequences are evaluated inside `AddRange`, while the read lock is
				// still held.
				var standardParamsGuids = _parameters.Values.Select(x => x.Key.Guid);
				var genParamsGuids = _genParameters.Values.Select(x => x.Key.Guid);
				var extParamsGuids = ExtParametersCache.Values.Select(x => x.Key.Guid);

				var result = new List<Guid>();
				// `Except` also drops repeats in the input, so each missing Guid appears once. For
				// example, {A, A, B} with B cached gives {A}.
				result.AddRange(guids.Except(standardParamsGuids).Except(genParamsGuids).Except(extParamsGuids));

				return result.AsReadOnly();
			}
		}

		#region Add

		public static void Add(ParameterInfo parameter)
		{
			using (new WriteLockSlimHelper(_lock))
			{
				// A type test picks the dictionary; anything neither extended nor generated is
				// stored as standard.
				if (parameter is ExtendedParameterInfo extendedParameter)
				{
					// True also registers each named alias link of the parameter as a cache entry
					// of its own.
					AddExtendedParameter(extendedParameter, true);
				}
				else if (parameter is GeneratedParameterInfo generatedParameter)
				{
					AddGeneratedParameter(generatedParameter);
				}
				else
				{
					AddParameter(parameter);
				}
			}
		}

		/// <summary>
		/// One write lock covers the whole batch so readers never see it half added; the
		/// single-item Add takes the same lock again, which the recursion policy allows.
		/// </summary>
		public static void Add(IEnumerable<ParameterInfo> parameters)
		{
			using (new WriteLockSlimHelper(_lock))
			{
				foreach (var parameter in parameters)
				{
					Add(parameter);
				}
			}
		}

		private static void AddParameter(ParameterInfo parameter)
		{
			// Indexer assignment replaces an entry with the same id instead of failing on a
			// duplicate.
			_parameters[parameter.Key.Id] = parameter;
			_allParameters[parameter.Key.Id] = parameter;
		}

		private static void AddGeneratedParameter(GeneratedParameterInfo parameter)
		{
			_genParameters[parameter.Key.Id] = parameter;
			_allParameters[parameter.Key.Id] = parameter;
		}

		private static void AddExtendedParameter(ExtendedParameterInfo extendedParameter, Boolean addAliases)
		{
			var extendedParameterId = extendedParameter.Key.Id;
			ExtParametersCache[extendedParameterId] = extendedParameter;
			_allParameters[extendedParameterId] = extendedParameter;
			// An extended parameter is kept in three places (its dictionary, the union and the
			// Guid index), and the remove helpers must undo all three.
			_extParametersGuids[extendedParameter.Key.Guid] = extendedParameterId;

			if (extendedParameter is AliasedParameterInfo aliasedParameterInfo)
			{
				// Registering the master id marks this entry as an alias.
				_extParametersAliases[extendedParameterId] = aliasedParameterInfo.MasterAttributeKey.Id;

				// When the master is cached, its `Aliases` list is kept in step: a link with the
				// same id is updated through `Assign`, otherwise the link is appended. When the
				// master is not cached, only the alias entry is stored.
				var masterAttributeInfo = FindCachedExtendedParameter(aliasedParameterInfo.MasterAttributeKey.Id);
				if (masterAttributeInfo != null)
				{
					masterAttributeInfo.Aliases = masterAttributeInfo.Aliases ?? new List<ExtendedParameterReferenceLink>();

					var aliasReference = masterAttributeInfo.Aliases.FirstOrDefault(referenceLink => referenceLink.Key.Id == extendedParameterId);
					if (aliasReference != null)
						aliasReference.Assign(aliasedParameterInfo.Alias);
					else
						masterAttributeInfo.Aliases.Add(aliasedParameterInfo.Alias);
				}
			}

			// Alias entries are added with false, so adding an alias never expands aliases again.
			if (addAliases)
			{
				// Добавим псевдонимы, если есть
				AddExtendedParameterAliases(extendedParameter);
			}
		}

		private static void AddExtendedParameterAlias(ExtendedParameterInfo extendedParameter, ExtendedParameterReferenceLink alias)
		{
			var extendedParameterAlias = AliasedParameterInfo.Create(extendedParameter, alias);
			AddExtendedParameter(extendedParameterAlias, false);
		}

		private static void AddExtendedParameterAliases(ExtendedParameterInfo extendedParameter)
		{
			if (extendedParameter.Aliases.IsNullOrEmpty())
				return;

			// Links with an empty `Alias` are skipped. Each remaining link is wrapped with its
			// master by `AliasedParameterInfo.Create` and stored as a separate extended entry.
			extendedParameter.Aliases
				.Where(referenceLink => !String.IsNullOrEmpty(referenceLink.Alias))
				.ForEach(referenceLink => AddExtendedParameterAlias(extendedParameter, referenceLink));
		}

		#endregion Add

		/// <summary>
		/// Удаляет параметры с указанными идентификаторами из кэша.
		/// </summary>
		/// <param name="ids">Идентификаторы удаляемых параметров.</param>
		public static void Remove(IEnumerable<Int32> ids)
		{
			using (new WriteLockSlimHelper(_lock))
			{
				foreach (int id in ids)
				{
					// Order matters: a negative id passes the first test and goes to
					// `RemoveParameter`. An alias id is also in `ExtParametersCache`, but
					// `IsExtendedParameter` rejects it, so it reaches the alias branch. An id that
					// matches no test is ignored.
					if (IsStandardOrSystemParameter(id))
						RemoveParameter(id);
					else if (IsGeneratedParameter(id))
						RemoveGeneratedParameter(id);
					else if (IsExtendedParameter(id))
						RemoveExtendedParameter(id);
					else if (IsAliasedParameter(id))
						RemoveExtendedParameterAlias(id);
				}
			}
		}

		/// <summary>
		/// Добавляет параметр в его закешированную группу (если он там есть).
		/// </summary>
		/// <param name="parameter"></param>
		internal static void AddToCachedParameterGroup(ParameterInfo parameter)
		{
			var groupId = parameter.GroupId;
			// Group id 0 means no group, so nothing is done; this method takes no cache lock.
			if (groupId == 0)
				return;

			var cachedGroup = ParameterGroupCache.Get(groupId);
			if (cachedGroup == null)
				return;

			var parameterId = parameter.Key.Id;
			var cachedGroupParameters = cachedGroup.Parameters;
			if (cachedGroupParameters == null)
				return;

			// `SingleOrDefault` throws if the group's list holds this id more than once.
			var cachedGroupParameter = cachedGroupParameters.SingleOrDefault(x => x.Key.Id == parameterId);
			if (cachedGroupParameter == null)
				cachedGroupParameters.Add(parameter);
			else
				cachedGroupParameters[cachedGroupParameters.IndexOf(cachedGroupParameter)] = parameter;
		}

		/// <summary>
		/// Удаляет параметр из закешированной группы (если там есть).
		/// </summary>
		/// <param name="groupId"></param>
		/// <param name="parameterId"></param>
		internal static void RemoveFromCachedParameterGroup(Int32 groupId, Int32 parameterId)
		{
			if (groupId == 0)
				return;

			var cachedGroup = ParameterGroupCache.Get(groupId);
			if (cachedGroup == null)
				return;

			var cachedGroupParameters = cachedGroup.Parameters;
			if (cachedGroupParameters == null)
				return;

			var cachedGroupParameter = cachedGroupParameters.SingleOrDefault(x => x.Key.Id == parameterId);
			if (cachedGroupParameter != null)
				cachedGroupParameters.Remove(cachedGroupParameter);
		}

		private static void RemoveParameter(Int32 id)
		{
			// `TryRemove` does nothing when the id is absent, so removing an uncached id is
			// harmless.
			ParameterInfo parameter;
			_parameters.TryRemove(id, out parameter);
			_allParameters.TryRemove(id, out parameter);
		}

		private static void RemoveGeneratedParameter(Int32 id)
		{
			GeneratedParameterInfo parameterInfo;
			_genParameters.TryRemove(id, out parameterInfo);

			ParameterInfo parameter;
			_allParameters.TryRemove(id, out parameter);
		}

		private static void RemoveExtendedParameter(Int32 id)
		{
			// The Guid index is cleared first, because the Guid can only be read from the cached
			// entry before it is removed.
			if (ExtParametersCache.TryGetValue(id, out var extendedParameterInfo))
			{
				_extParametersGuids.TryRemove(extendedParameterInfo.Key.Guid, out _);
			}

			// Aliases go before the master, since `RemoveExtendedParameterAliases` reads the
			// master's `Aliases` list from the cache.
			RemoveExtendedParameterAliases(id);

			ExtParametersCache.TryRemove(id, out var parameterInfo);

			ParameterInfo parameter;
			_allParameters.TryRemove(id, out parameter);
		}

		private static void RemoveExtendedParameterAlias(Int32 id)
		{
			// The link comes from the alias table (`_aliases`), not from the cached entry. If the
			// table does not hold it, the master's list and the Guid index are left as they are,
			// and only the id-keyed entries below are removed.
			var aliasInfo = GetCachedExtendedParameterInfoAlias(id);
			if (aliasInfo != null)
			{
				var extendedParameter = FindCachedExtendedParameter(aliasInfo.ParameterId);

				if (extendedParameter != null && extendedParameter.HasAnyAlias)
				{
					// Only links with a non-empty alias are removed, the same ones
					// `AddExtendedParameterAliases` turned into entries.
					extendedParameter.Aliases.RemoveAll(referenceLink => referenceLink.Key.Id == id && !String.IsNullOrEmpty(referenceLink.Alias));
				}

				_extParametersGuids.TryRemove(aliasInfo.Key.Guid, out _);
			}

			_extParametersAliases.TryRemove(id, out _);
			ExtParametersCache.TryRemove(id, out _);
			_allParameters.TryRemove(id, out _);
		}

		private static void RemoveExtendedParameterAliases(Int32 extendedParameterId)
		{
			// When called from `Remove`, this write lock is entered a second time on the same
			// thread, which the recursion policy permits.
			using (new WriteLockSlimHelper(_lock))
			{
				ExtendedParameterInfo extendedParameter;
				if (ExtParametersCache.TryGetValue(extendedParameterId, out extendedParameter))
				{
					if (!extendedParameter.Aliases.IsNullOrEmpty())
					{
						// `ToList` snapshots the ids because `RemoveExtendedParameterAlias`
						// removes links from this same `Aliases` list while the loop runs.
						foreach (int aliasId in extendedParameter.Aliases
							.Where(referenceLink => !String.IsNullOrEmpty(referenceLink.Alias))
								.Select(referenceLink => referenceLink.Key.Id)
								.ToList())
						{
							RemoveExtendedParameterAlias(aliasId);
						}
					}

					// Called once each alias entry has been removed, to clear the master's alias
					// links.
					extendedParameter.ClearAliases();
				}
			}
		}

		#endregion Работа с кэшом

		/// <summary>
		/// Ищет параметр.
		/// </summary>
		/// <param name="id">Идентификатор параметра.</param>
		/// <returns>Найденный параметр, либо null.</returns>
		public static ParameterInfo Find(Int32 id)
		{
			// Id 0 returns null without a database call.
			if (id == 0)
				return null;

			using (new ReadLockSlimHelper(_lock))
			{
				// Lookup order is standard, generated, extended. Alias entries are stored in
				// `ExtParametersCache`, so an alias id is found by the third lookup.
				ParameterInfo result;
				_parameters.TryGetValue(id, out result);
				if (result != null)
					return result;

				GeneratedParameterInfo generatedResult;
				_genParameters.TryGetValue(id, out generatedResult);
				if (generatedResult != null)
					return generatedResult;

				ExtendedParameterInfo extResult;
				ExtParametersCache.TryGetValue(id, out extResult);
				if (extResult != null)
					return extResult;
			}

			// The database calls and Add run outside the read lock; Add takes the write lock itself,
			// and two threads missing the same id both load it and the later write replaces the
			// earlier.
			var parameter = GetStandardParameterInfoFromDb(id);
			if (parameter != null)
			{
				Add(parameter);
				return parameter;
			}

			// The extended loader also resolves an alias id to its master and wraps the result.
			parameter = GetExtendedParameterInfoFromDb(id);
			if (parameter != null)
			{
				Add(parameter);
				return parameter;
			}

			// A miss is not remembered, so the next call for the same id goes to the database
			// again.
			return null;
		}

		/// <summary>
		/// Ищет параметр по Guid.
		/// </summary>
		/// <param name="guid">Guid искомого параметра.</param>
		/// <returns>Найденный параметр, либо null.</returns>
		public static ParameterInfo Find(Guid guid)
		{
			if (guid == Guid.Empty)
				return null;

			using (new ReadLockSlimHelper(_lock))
			{
				// Standard and generated parameters have no Guid index, so they are scanned in
				// full; extended ones use `_extParametersGuids`.
				var result = _parameters.Values.FirstOrDefault(p => p.Key.Guid == guid);
				if (result != null)
					return result;

				var resultGeneric = _genParameters.Values.FirstOrDefault(p => p.Key.Guid == guid);
				if (resultGeneric != null)
					return resultGeneric;

				// If the Guid is indexed but the entry is gone, this returns null without a
				// database call.
				if (_extParametersGuids.TryGetValue(guid, out var id))
					return FindCachedExtendedParameter(id);
			}

			var parameter = GetStandardParameterInfoFromDb(guid);
			if (parameter != null)
			{
				Add(parameter);
				return parameter;
			}

			parameter = GetExtendedParameterInfoFromDb(guid);
			if (parameter != null)
			{
				Add(parameter);
				return parameter;
			}

			return null;
		}

		public static Boolean IsStandardOrSystemParameter(Int32 parameterId)
		{
			// Negative ids count as system parameters even when they are not cached.
			if (parameterId < 0) // это идентификаторы системных параметров
				return true;

			return _parameters.ContainsKey(parameterId);
		}

		public static Boolean IsGeneratedParameter(Int32 parameterId)
		{
			// A negative id is therefore both standard and generated; `Remove` tests the standard
			// check first.
			if (parameterId < 0) // это идентификаторы системных параметров
				return true;

			return _genParameters.ContainsKey(parameterId);
		}

		public static Boolean IsExtendedParameter(Int32 parameterId)
		{
			// Alias entries are also keys of `ExtParametersCache`; the second test excludes them.
			return ExtParametersCache.ContainsKey(parameterId) && !_extParametersAliases.ContainsKey(parameterId);
		}

		public static Boolean IsExtendedOrAliasedParameter(Int32 parameterId)
		{
			return ExtParametersCache.ContainsKey(parameterId) || _extParametersAliases.ContainsKey(parameterId);
		}

		public static Boolean IsAliasedParameter(Int32 parameterId)
		{
			return _extParametersAliases.ContainsKey(parameterId);
		}

		public static Int32 GetExtendedParameterId(Guid parameterGuid)
		{
			// The argument check runs before the lookup. A Guid that is not indexed yields 0,
			// which the Guid overload of `FindCachedExtendedParameter` treats as not found.
			ArgumentsValidator.ThrowIfParameterGuidIsEmtpy(parameterGuid);

			if (!_extParametersGuids.TryGetValue(parameterGuid, out var id))
				return 0;

			return id;
		}

		/// <summary>
		/// Looks only in the cache, with no database load and no lock.
		/// </summary>
		public static ExtendedParameterInfo FindCachedExtendedParameter(Int32 parameterId)
		{
			if (parameterId == 0)
				return null;

			if (ExtParametersCache.TryGetValue(parameterId, out var result))
				return result;

			return null;
		}

		public static ExtendedParameterInfo FindCachedExtendedParameter(Guid parameterGuid)
		{
			if (parameterGuid == Guid.Empty)
				return null;

			var parameterId = GetExtendedParameterId(parameterGuid);
			if (parameterId != 0)
				return FindCachedExtendedParameter(parameterId);

			return null;
		}

		public static ExtendedParameterInfo FindCachedExtendedParameter(Int32 parameterId, Int32 groupId)
		{
			if (parameterId == 0)
				return null;

			var parameterInfo = FindCachedExtendedParameter(parameterId);
			// Returns the cached parameter only when `IsLinkedToGroup` confirms the group;
			// otherwise null, including when it is not cached.
			if (parameterInfo?.IsLinkedToGroup(groupId) == true)
				return parameterInfo;

			return null;
		}

		#endregion Работа с параметрами

		#region Очистка кэша

		public static void Clear()
		{
			// The three id dictionaries are cleared under the write lock. Extended data is then
			// cleared with `fullClear`, because `_allParameters` is already empty.
			using (new WriteLockSlimHelper(_lock))
			{
				_allParameters.Clear();
				_parameters.Clear();
				_genParameters.Clear();
			}

			ClearExtendedParameters(fullClear: true);
		}

		/// <summary>
		/// Очищает расширяемые параметры. (Стандартные и системные не затрагивает).
		/// </summary>
		public static void ClearExtendedParameters(Boolean fullClear = false)
		{
			// On a partial clear, only extended and alias ids are taken out of `_allParameters`,
			// so standard and generated entries stay.
			if (!fullClear)
			{
				foreach (int parameterId in ExtParametersCache.Keys)
				{
					ParameterInfo parameterInfo;
					_allParameters.TryRemove(parameterId, out parameterInfo);
				}
			}

			ExtParametersCache.Clear();
			_extParametersAliases.Clear();
			_extParametersGuids.Clear();

			_aliases.Clear();
			_aliasesGuids.Clear();
			// Resetting the time makes the next alias miss reload the table at once instead of
			// waiting out the ten minutes.
			_aliasesLoadDateTime = DateTime.MinValue;
		}

		#endregion Очистка кэша

		#region Алиасы

		public static void LoadAliases()
		{
			using (var databaseGateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				// The table is read before the write lock is taken, so readers are blocked only
				// while the dictionaries are refilled. Links missing from the table disappear, and
				// for a repeated id or Guid the last row wins.
				var aliasesList = ParametersAliasesReader.ReadParametersAliasesTable(databaseGateway);

				using (new WriteLockSlimHelper(_lock))
				{
					_aliases.Clear();
					_aliasesGuids.Clear();
					aliasesList.ForEach(alias =>
					{
						_aliases[alias.Key.Id] = alias;
						_aliasesGuids[alias.Key.Guid] = alias;
					});
				}

				// The time is stored in local time once the refill is done; the lifetime check
				// compares against `DateTime.Now`.
				_aliasesLoadDateTime = DateTime.Now;
			}
		}

		public static ExtendedParameterReferenceLink GetCachedExtendedParameterInfoAlias(Int32 aliasId)
		{
			using (new ReadLockSlimHelper(_lock))
			{
				if (_aliases.TryGetValue(aliasId, out var result))
					return result;
			}

			return null;
		}

		public static ExtendedParameterReferenceLink GetExtendedParameterInfoAlias(Int32 aliasId)
		{
			var result = GetCachedExtendedParameterInfoAlias(aliasId);
			if (result != null)
				return result;

			// On a miss, the table is reloaded only if it was never loaded or its last load is at
			// least ten minutes old. For example, a load 5 minutes ago gives 10 > 5, so null is
			// returned at once; after 11 minutes the table is reloaded and the lookup tried again.
			if (AliasesCacheLoaded && _aliasesCacheMaxLifeTime > (DateTime.Now - _aliasesLoadDateTime))
				return null;

			LoadAliases();

			return GetCachedExtendedParameterInfoAlias(aliasId);
		}

		public static ExtendedParameterReferenceLink GetCachedExtendedParameterInfoAlias(Guid aliasGuid)
		{
			using (new ReadLockSlimHelper(_lock))
			{
				if (_aliasesGuids.TryGetValue(aliasGuid, out var result))
					return result;
			}

			return null;
		}

		public static ExtendedParameterReferenceLink GetExtendedParameterInfoAlias(Guid aliasGuid)
		{
			var result = GetCachedExtendedParameterInfoAlias(aliasGuid);
			if (result != null)
				return result;

			if (AliasesCacheLoaded && _aliasesCacheMaxLifeTime > (DateTime.Now - _aliasesLoadDateTime))
				return null;

			LoadAliases();

			return GetCachedExtendedParameterInfoAlias(aliasGuid);
		}

		#endregion Алиасы

		#region Загрузка параметров из БД

		public static ParameterInfoCollection GetExtendedParameters()
		{
			using (new ReadLockSlimHelper(_lock))
			{
				// Returns a new collection built from the current values, including alias entries.
				return new ParameterInfoCollection(ExtParametersCache.Values);
			}
		}

		public static ParameterInfoCollection ReadExtendedParameters()
		{
			// With the default partial clear, standard and generated parameters stay. The gateway
			// result is returned to the caller and is not added to the cache here.
			ClearExtendedParameters();

			using (var databaseGateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				var gateway = new ExtendedParametersGateway(databaseGateway);
				return gateway.GetParameters();
			}
		}

		private static ParameterInfo GetStandardParameterInfoFromDb(Int32 id)
		{
			using (var databaseGateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				var gateway = new ParametersGateway(databaseGateway);
				return gateway.GetNotCachedParameter(id);
			}
		}

		private static ParameterInfo GetStandardParameterInfoFromDb(Guid guid)
		{
			using (var databaseGateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				var gateway = new ParametersGateway(databaseGateway);
				return gateway.GetNotCachedParameter(guid);
			}
		}

		private static ParameterInfo GetExtendedParameterInfoFromDb(Int32 id)
		{
			// Starts as the requested id. If that id is an alias, it becomes the master's id, so
			// the master is loaded and then wrapped with the alias link.
			var realId = id;

			using (var databaseGateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				// This lookup may reload the alias table, which opens its own gateway.
				ExtendedParameterReferenceLink alias = GetExtendedParameterInfoAlias(realId);
				if (alias != null)
					realId = alias.ParameterId;

				var gateway = new ExtendedParametersGateway(databaseGateway);
				var parameter = gateway.GetNotCachedParameter(realId) as ExtendedParameterInfo;

				// For example, if alias 500 points to master 100, master 100 is loaded and wrapped
				// with link 500; a plain id returns the loaded parameter unchanged.
				if (alias != null && parameter != null)
					return AliasedParameterInfo.Create(parameter, alias);

				return parameter;
			}
		}

		private static ParameterInfo GetExtendedParameterInfoFromDb(Guid guid)
		{
			var realGuid = guid;

			using (var databaseGateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				ParameterInfo parameter;

				ExtendedParameterReferenceLink alias = GetExtendedParameterInfoAlias(realGuid);
				if (alias != null)
				{
					// For an alias Guid, the master is loaded by id through the id loader, which
					// runs its own alias check on that id.
					parameter = GetExtendedParameterInfoFromDb(alias.ParameterId) as ExtendedParameterInfo;
				}
				else
				{
					var gateway = new ExtendedParametersGateway(databaseGateway);
					parameter = gateway.GetNotCachedParameter(realGuid) as ExtendedParameterInfo;
				}

				if (alias != null && parameter != null)
					return AliasedParameterInfo.Create(parameter as ExtendedParameterInfo, alias);

				return parameter;
			}
		}

		#endregion Загрузка параметров из БД

		#region Помечаем параметры на удаление

		/// <summary>
		/// Deletion marks are kept apart from the cache: `Remove` and `Clear` do not touch them,
		/// and only `ResetIsDeletedCache` empties them.
		/// </summary>
		private readonly static ConcurrentHashSet<Int32> _deletedParameters = new ConcurrentHashSet<Int32>();
		private readonly static ConcurrentHashSet<Guid> _deletedParametersGuids = new ConcurrentHashSet<Guid>();

		/// <summary>
		/// Помечаем параметр на удаление.
		/// </summary>
		public static void MarkParameterAsDeleted(ParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			// Both the id and the Guid are marked, so a check by either key finds the parameter.
			MarkParameterAsDeleted(parameterInfo.Key.Id);
			MarkParameterAsDeleted(parameterInfo.Key.Guid);
		}

		/// <summary>
		/// Помечаем параметр на удаление.
		/// </summary>
		public static Boolean MarkParameterAsDeleted(Int32 deletedParameterId)
		{
			// Returns false when the id was already marked.
			return _deletedParameters.Add(deletedParameterId);
		}

		/// <summary>
		/// Помечаем параметр на удаление.
		/// </summary>
		public static Boolean MarkParameterAsDeleted(Guid deletedParameterGuid)
		{
			return _deletedParametersGuids.Add(deletedParameterGuid);
		}

		/// <summary>
		/// Проверяет, что параметр помечен на удаление.
		/// </summary>
		/// <returns>true - если параметр помечен на удаление.</returns>
		public static Boolean IsParameterDeleted(ParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			// True when either the id or the Guid is marked.
			return IsParameterDeleted(parameterInfo.Key.Id) || IsParameterDeleted(parameterInfo.Key.Guid);
		}

		/// <summary>
		/// Проверяет, что параметр помечен на удаление.
		/// </summary>
		/// <returns>true - если параметр помечен на удаление.</returns>
		public static Boolean IsParameterDeleted(Int32 parameterId)
		{
			return _deletedParameters.Contains(parameterId);
		}

		/// <summary>
		/// Проверяет, что параметр помечен на удаление.
		/// </summary>
		/// <returns>true - если параметр помечен на удаление.</returns>
		public static Boolean IsParameterDeleted(Guid parameterGuid)
		{
			return _deletedParametersGuids.Contains(parameterGuid);
		}

		// Очищаем список помеченных на удаление.
		public static void ResetIsDeletedCache()
		{
			_deletedParameters.Clear();
			_deletedParametersGuids.Clear();
		}

		#endregion Помечаем параметры на удаление
	}
}

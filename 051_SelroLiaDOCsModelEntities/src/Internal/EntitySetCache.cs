/*
 * Caches load settings and loaded entity sets for reuse across loads. Load settings are keyed by
 * GetKey, and the first settings seen for a key become the instance that later Replace calls swap
 * in. Entity sets are grouped by parameter group id into EntitySetListCache lists, which TryFind
 * searches. When UseCache is off, Replace, FindList and Add(EntitySet) do nothing, so lookups
 * always miss.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace SelroLia.DOCs.Model.Entities.Internal;

internal sealed class EntitySetCache
{
	private readonly bool _cacheDisabled;

	private readonly Dictionary<int, EntitySetListCache> _entities = new();
	private readonly Dictionary<int, EntityLoadSettings> _entityLoadSettings = new();
	private readonly HashSet<int> _loadSettings = new();

	public EntitySetCache(EntityLoadSettings settings)
	{
		_cacheDisabled = !settings.UseCache;
	}

	public void Replace(ref EntityLoadSettings settings)
	{
		if (_cacheDisabled)
			return;

		if (TryGetEntityLoadSettings(settings, out var cachedLoadSettings))
			settings = cachedLoadSettings;
	}

	public void Replace(ref EntityLoadSettings settings, ref EntityLinkLoadSettings? linkSettings)
	{
		if (_cacheDisabled)
			return;

		if (TryGetEntityLoadSettings(settings, out var cachedLoadSettings))
		{
			settings = cachedLoadSettings;

			// Link settings are swapped only when the cached instance is itself link settings;
			// otherwise linkSettings stays unchanged.
			if (settings is EntityLinkLoadSettings cachedLinkLoadSettings)
				linkSettings = cachedLinkLoadSettings;
		}
	}

	/// <summary>
	/// The first call for a key stores the given settings and returns false. Later calls return
	/// true only when the stored instance compares unequal to the given one, so passing the stored
	/// instance itself returns false.
	/// </summary>
	private bool TryGetEntityLoadSettings(EntityLoadSettings settings,
		[NotNullWhen(true)] out EntityLoadSettings? cachedLoadSettings)
	{
		var key = settings.GetKey();

		if (_entityLoadSettings.TryGetValue(key, out cachedLoadSettings))
			return settings != cachedLoadSettings;

		_entityLoadSettings.Add(key, settings);

		return false;
	}

	public EntitySetListCache? FindList(EntitySet entitySet)
	{
		if (_cacheDisabled)
			return null;

		var id = entitySet.ParameterGroup.Id;

		return _entities.TryGetValue(id, out var list) ? list : null;
	}

	public bool TryFind(EntitySet entitySet, int id,
		[NotNullWhen(true)] out Entity? entity)
	{
		var list = FindList(entitySet);
		if (list is null)
		{
			entity = null;
			return false;
		}

		return list.TryFind(id, out entity);
	}

	public bool TryFind(EntitySet entitySet, int id,
		[NotNullWhen(true)] out Entity? entity, Func<Entity, bool> condition)
	{
		var list = FindList(entitySet);
		if (list is null)
		{
			entity = null;
			return false;
		}

		return list.TryFind(id, out entity, condition);
	}

	public void Add(EntitySet entitySet)
	{
		if (_cacheDisabled)
			return;

		var id = entitySet.ParameterGroup.Id;
		if (!_entities.TryGetValue(id, out var list))
			_entities.Add(id, list = new EntitySetListCache());

		list.Add(entitySet);
	}

	/// <summary>
	/// Records load settings by hash code and returns true only the first time a hash is seen. This
	/// runs even when caching is disabled.
	/// </summary>
	public bool Add(EntityLoadSettings loadSettings) =>
		_loadSettings.Add(loadSettings.GetHashCode());
}

/*
 * Holds the entity sets of one parameter group and finds a loaded entity by id across them. Sets
 * are searched in insertion order, so the first set holding the id wins. The two id sets record
 * entities whose parents or children are being loaded, and their Add methods return false for an
 * id already recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace SelroLia.DOCs.Model.Entities.Internal;

internal sealed class EntitySetListCache
{
	private readonly List<EntitySet> _entitySets = new();
	private readonly HashSet<int> _loadingParents = new();
	private readonly HashSet<int> _loadingChildren = new();

	public void Add(EntitySet entitySet) => _entitySets.Add(entitySet);

	public bool AddLoadingParent(Entity entity) => _loadingParents.Add(entity.Id);

	public bool AddLoadingChild(Entity entity) => _loadingChildren.Add(entity.Id);

	public bool TryFind(int id, [MaybeNullWhen(false)] out Entity entity)
	{
		foreach (var entitySet in _entitySets)
		{
			if (entitySet.TryGetLoadedEntity(id, out entity))
				return true;
		}

		entity = null;
		return false;
	}

	/// <summary>
	/// A set whose entity fails the condition is skipped, and the search goes on to later sets.
	/// </summary>
	public bool TryFind(int id, [MaybeNullWhen(false)] out Entity entity, Func<Entity, bool> condition)
	{
		foreach (var entitySet in _entitySets)
		{
			if (entitySet.TryGetLoadedEntity(id, out entity) && condition(entity))
				return true;
		}

		entity = null;
		return false;
	}

	public override string ToString() => $"Count: {_entitySets.Count}";
}

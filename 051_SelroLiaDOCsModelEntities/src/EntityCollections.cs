/*
 * Supplies the read-only entity lists that serve as an entity's children or parents, and each
 * variant takes its items from a different place: hierarchy links, a plain entity list, a single
 * entity, or nothing. EntityCollection fixes the shared contract and stores the hierarchy links,
 * and each Create factory returns the shared Empty instance when its input has nothing. Indexers
 * and enumerators expose only the direct items. GetAllEntities and GetAllHierarchy go deeper by
 * following each item's Children or Parents for as long as those are the same collection kind.
 * Most of these walks build a new list, while the special and empty variants return an existing
 * list or array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Entities
{
	/// <summary>
	/// Children backed by hierarchy links, where each direct item is the Child side of a link and
	/// the link Id is used to skip repeats during deep walks.
	/// </summary>
	internal sealed class ComplexChildrenEntityCollection : EntityCollection
	{
		/// <summary>
		/// Depth at which the capacity estimate stops recursing, so a cycle in the Children graph
		/// cannot make the estimate recurse forever.
		/// </summary>
		private const int _maxLevel = 3;

		private ComplexChildrenEntityCollection(IReadOnlyList<HierarchyEntity> hierarchyEntities) : base(hierarchyEntities)
		{
		}

		/// <summary>
		/// Null or empty input yields the shared Empty instance, so callers can check Count without
		/// caring which concrete type they got.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static EntityCollection Create(IReadOnlyList<HierarchyEntity> hierarchyEntities)
		{
			if (!hierarchyEntities.IsNullOrEmptyReadOnlyCollection())
			{
				return new ComplexChildrenEntityCollection(hierarchyEntities);
			}

			return EntityCollection.Empty;
		}

		/// <summary>
		/// Works in two passes. The first estimates the final size so the result list is allocated
		/// once, and the second collects children depth-first, each child followed by its own
		/// nested complex children. If the estimate falls short, the List still grows as needed.
		/// </summary>
		public sealed override IReadOnlyList<Entity> GetAllEntities()
		{
			int length = Hierarchy.Count;

			if (length == 0)
				return Array.Empty<Entity>();

			HashSet<int> checkedHierarchy = new HashSet<int>(length);
			FillAllEntitiesCapacity(ref length, checkedHierarchy);
			// Both passes record visited Ids in the same set. Without clearing it, every Id would
			// already be present and FillAllEntities would add nothing.
			checkedHierarchy.Clear();

			List<Entity> result = new List<Entity>(length);
			FillAllEntities(result, checkedHierarchy);

			return result;
		}

		/// <summary>
		/// Same two-pass scheme as GetAllEntities, but it returns the links themselves, so Parent
		/// and Id stay available for each item.
		/// </summary>
		public sealed override IReadOnlyList<HierarchyEntity> GetAllHierarchy()
		{
			int length = Hierarchy.Count;

			if (length == 0)
				return Array.Empty<HierarchyEntity>();

			HashSet<int> checkedHierarchy = new HashSet<int>(length);
			FillAllEntitiesCapacity(ref length, checkedHierarchy);
			checkedHierarchy.Clear();

			List<HierarchyEntity> result = new List<HierarchyEntity>(length);
			FillAllHierarchy(result, checkedHierarchy);

			return result;
		}

		public sealed override int Count
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Hierarchy.Count;
		}

		/// <summary>
		/// Returns the Child of the link at that position, so index and Count refer to direct links
		/// only, never to nested ones.
		/// </summary>
		public sealed override Entity this[int index]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Hierarchy[index].Child;
		}

		/// <summary>
		/// The link list is returned as BaseEntity items through IReadOnlyList covariance, without
		/// copying.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
			=> Hierarchy;

		/// <summary>
		/// No list of Entity exists here, only links, so callers need the indexer, the enumerator
		/// or GetBaseEntities.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<Entity> GetEntities()
			=> throw new NotSupportedException();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override IEnumerator<Entity> GetEnumerator()
			=> new Enumerator(Hierarchy);

		/// <summary>
		/// Struct enumerator over the links that yields each Child. It starts at -1, so the first
		/// MoveNext moves to index 0.
		/// </summary>
		private struct Enumerator : IEnumerator<Entity>
		{
			private readonly IReadOnlyList<HierarchyEntity> _hierarchyEntities;
			private Int32 _current;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public Enumerator(IReadOnlyList<HierarchyEntity> hierarchyEntities)
			{
				this._hierarchyEntities = hierarchyEntities;
				this._current = -1;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public Boolean MoveNext()
				=> ++_current < _hierarchyEntities.Count;

			public readonly Entity Current
			{
				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				get => _current < _hierarchyEntities.Count ? _hierarchyEntities[_current].Child : throw new InvalidOperationException();
			}
			readonly Object IEnumerator.Current => _current < _hierarchyEntities.Count ? _hierarchyEntities[_current].Child : throw new InvalidOperationException();
			void IEnumerator.Reset() => _current = -1;
			public readonly void Dispose() { }
		}

		/// <summary>
		/// Adds nested child counts to capacity, which the caller seeds with the top-level count.
		/// Example: 2 top links whose children each hold 3 links with no deeper complex children
		/// give 2 + 3 + 3 = 8. The call at level 3 still adds its entries' counts but does not
		/// recurse further.
		/// </summary>
		private void FillAllEntitiesCapacity(ref Int32 capacity, HashSet<Int32> checkedHierarchy, Int32 level = 0)
		{
			level++;
			Boolean checkNextLevel = level < _maxLevel;

			// очень узко-специфичный код, вне контекста не будет работать

			foreach (HierarchyEntity hierarchyEntity in Hierarchy)
			{
				// HashSet.Add returns false for an Id that was already counted, so a link reached
				// twice adds nothing the second time, and neither does its subtree.
				if (checkedHierarchy.Add(hierarchyEntity.Id))
				{
					if (hierarchyEntity.Child.Children is ComplexChildrenEntityCollection complexChildrenEntityCollection)
					{
						capacity += complexChildrenEntityCollection.Hierarchy.Count;

						// тут может возникнуть бесконечная рекурсия
						// однако в свойствах достаточно сложно получить бесконечный цикл
						// а реализовать такую проверку для каждого скалярного свойства = замедлить многократно
						// поэтому будем проверять только первые три уровня

						if (checkNextLevel)
						{
							// The same set is passed down, so Ids seen at any depth are skipped
							// everywhere else in this walk.
							complexChildrenEntityCollection.FillAllEntitiesCapacity(ref capacity, checkedHierarchy, level);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pre-order walk with no depth limit. It ends because an Id already in the set is neither
		/// added nor descended into, so each link is visited at most once.
		/// </summary>
		private void FillAllEntities(List<Entity> result, HashSet<Int32> checkedHierarchy)
		{
			foreach (HierarchyEntity hierarchyEntity in Hierarchy)
			{
				if (checkedHierarchy.Add(hierarchyEntity.Id))
				{
					result.Add(hierarchyEntity.Child);

					if (hierarchyEntity.Child.Children is ComplexChildrenEntityCollection complexChildrenEntityCollection)
					{
						complexChildrenEntityCollection.FillAllEntities(result, checkedHierarchy);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors FillAllEntities in the same order with the same Id checks, but adds the link
		/// instead of its Child.
		/// </summary>
		private void FillAllHierarchy(List<HierarchyEntity> result, HashSet<Int32> checkedHierarchy)
		{
			foreach (HierarchyEntity hierarchyEntity in Hierarchy)
			{
				if (checkedHierarchy.Add(hierarchyEntity.Id))
				{
					result.Add(hierarchyEntity);

					if (hierarchyEntity.Child.Children is ComplexChildrenEntityCollection complexChildrenEntityCollection)
					{
						complexChildrenEntityCollection.FillAllHierarchy(result, checkedHierarchy);
					}
				}
			}
		}
	}

	/// <summary>
	/// Parents backed by hierarchy links, where each direct item is the Parent side of a link.
	/// Unlike the children variant, its deep walks keep no visited set.
	/// </summary>
	internal sealed class ComplexParentsEntityCollection : EntityCollection
	{
		private ComplexParentsEntityCollection(IReadOnlyList<HierarchyEntity> hierarchyEntities) : base(hierarchyEntities)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static EntityCollection Create(IReadOnlyList<HierarchyEntity> hierarchyEntities)
		{
			if (!hierarchyEntities.IsNullOrEmptyReadOnlyCollection())
			{
				return new ComplexParentsEntityCollection(hierarchyEntities);
			}

			return EntityCollection.Empty;
		}

		/// <summary>
		/// Adds the direct parents first, then the ancestors. Example: parents P1 and P2, where P1
		/// has parent G1, gives P1, P2, G1, followed by G1's ancestors.
		/// </summary>
		public sealed override IReadOnlyList<Entity> GetAllEntities()
		{
			List<Entity> result = new List<Entity>(Hierarchy.Count);

			foreach (HierarchyEntity hierarchyEntity in Hierarchy)
			{
				result.Add(hierarchyEntity.Parent);
			}

			FillAllEntities(result);

			return result;
		}

		public sealed override IReadOnlyList<HierarchyEntity> GetAllHierarchy()
		{
			// The copy constructor starts the result with the direct links, and the recursive walk
			// then appends the links of the ancestors.
			List<HierarchyEntity> result = new List<HierarchyEntity>(Hierarchy);

			FillAllHierarchy(result);

			return result;
		}

		public sealed override int Count
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Hierarchy.Count;
		}

		public sealed override Entity this[int index]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Hierarchy[index].Parent;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
			=> Hierarchy;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<Entity> GetEntities()
			=> throw new NotSupportedException();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override IEnumerator<Entity> GetEnumerator()
			=> new Enumerator(Hierarchy);

		private struct Enumerator : IEnumerator<Entity>
		{
			private readonly IReadOnlyList<HierarchyEntity> _hierarchyEntities;
			private Int32 _current;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public Enumerator(IReadOnlyList<HierarchyEntity> hierarchyEntities)
			{
				this._hierarchyEntities = hierarchyEntities;
				this._current = -1;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public Boolean MoveNext()
				=> ++_current < _hierarchyEntities.Count;

			public readonly Entity Current
			{
				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				get => _current < _hierarchyEntities.Count ? _hierarchyEntities[_current].Parent : throw new InvalidOperationException();
			}
			readonly Object IEnumerator.Current => _current < _hierarchyEntities.Count ? _hierarchyEntities[_current].Parent : throw new InvalidOperationException();
			void IEnumerator.Reset() => _current = -1;
			public readonly void Dispose() { }
		}

		/// <summary>
		/// For each parent whose own Parents are complex, it appends all of that parent's parents
		/// first and then recurses into them. No Id check is made, so an ancestor reached through
		/// two paths is added once for each path.
		/// </summary>
		private void FillAllEntities(List<Entity> result)
		{
			foreach (HierarchyEntity hierarchyEntity in Hierarchy)
			{
				if (hierarchyEntity.Parent.Parents is ComplexParentsEntityCollection complexParentsEntityCollection)
				{
					foreach (HierarchyEntity parentHierarchyEntity in complexParentsEntityCollection.Hierarchy)
					{
						result.Add(parentHierarchyEntity.Parent);
					}

					complexParentsEntityCollection.FillAllEntities(result);
				}
			}
		}

		/// <summary>
		/// Appends each parent's parent links as a block and then recurses into them. It stops only
		/// where a parent's Parents is not a complex collection.
		/// </summary>
		private void FillAllHierarchy(List<HierarchyEntity> result)
		{
			foreach (HierarchyEntity hierarchyEntity in Hierarchy)
			{
				// тут возможно бесконечная рекурсия, но в структуре сущностей у частей есть маркер конца, так что такого случая быть не может,
				// ошибка могла быть допущена при генерации соглашений, но их считаем корректными

				if (hierarchyEntity.Parent.Parents is ComplexParentsEntityCollection complexParentsEntityCollection)
				{
					result.AddRange(complexParentsEntityCollection.Hierarchy);

					complexParentsEntityCollection.FillAllHierarchy(result);
				}
			}
		}
	}

	internal sealed class EmptyEntityCollection : EntityCollection
	{
		internal EmptyEntityCollection() : base(Array.Empty<HierarchyEntity>())
		{
		}

		public sealed override IReadOnlyList<Entity> GetAllEntities()
			=> Array.Empty<Entity>();

		public sealed override IReadOnlyList<HierarchyEntity> GetAllHierarchy()
			=> Array.Empty<HierarchyEntity>();

		public sealed override int Count => 0;

		/// <summary>
		/// Throws for every index, because Count is 0.
		/// </summary>
		public sealed override Entity this[int index] => throw new ArgumentOutOfRangeException();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
			=> Array.Empty<BaseEntity>();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<Entity> GetEntities()
			=> Array.Empty<Entity>();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override IEnumerator<Entity> GetEnumerator()
			=> new Enumerator();

		private struct Enumerator : IEnumerator<Entity>
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public readonly Boolean MoveNext() => false;

			public readonly Entity Current
			{
				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				get => throw new InvalidOperationException();
			}
			readonly Object IEnumerator.Current => throw new InvalidOperationException();
			readonly void IEnumerator.Reset() { }
			public readonly void Dispose() { }
		}
	}

	/// <summary>
	/// Common base for every entity list. It keeps the hierarchy links and leaves item access and
	/// the deep walks to the subclasses.
	/// </summary>
	public abstract class EntityCollection : LinkEntity, IReadOnlyList<Entity>
	{
		#region Fields

		/// <summary>
		/// A single shared instance, so every empty result from the Create factories is this same
		/// object.
		/// </summary>
		internal static readonly EntityCollection Empty = new EmptyEntityCollection();

		#endregion

		#region Methods

		public abstract IReadOnlyList<Entity> GetAllEntities();
		public abstract IReadOnlyList<HierarchyEntity> GetAllHierarchy();

		public abstract Int32 Count { get; }
		public abstract Entity this[Int32 index] { get; }

		public abstract IEnumerator<Entity> GetEnumerator();

		#endregion

		#region Constructor

		protected EntityCollection(IReadOnlyList<HierarchyEntity> hierarchyEntities)
		{
			// A null list is rejected at construction, so subclasses can read Hierarchy without
			// checking it. Variants without links pass an empty array instead.
			Hierarchy = hierarchyEntities ?? throw new ArgumentNullException(nameof(hierarchyEntities));
		}

		#endregion

		#region Properites

		/// <summary>
		/// Direct hierarchy links. The simple, special and empty variants always leave this empty,
		/// even when Count is above zero.
		/// </summary>
		public IReadOnlyList<HierarchyEntity> Hierarchy { get; }

		#endregion

		#region Object

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override String ToString()
			=> $"Entities:{Count}";

		#endregion

		#region IEnumerable

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		IEnumerator IEnumerable.GetEnumerator()
			=> this.GetEnumerator();

		#endregion

		/// <summary>
		/// These single-item accessors from LinkEntity do not apply to a list, so every subclass
		/// inherits a throwing version.
		/// </summary>
		internal sealed override BaseEntity GetBaseEntity()
			=> throw new NotSupportedException();

		internal sealed override Entity GetEntity()
			=> throw new NotSupportedException();

		internal sealed override HierarchyEntity GetHierarchyEntity()
			=> throw new NotSupportedException();

		internal sealed override HierarchyEntity[] GetHierarchyEntities()
			=> throw new NotSupportedException();
	}

	/// <summary>
	/// Children kept as a plain Entity list with no links, so GetAllHierarchy is always empty here.
	/// </summary>
	internal sealed class SimpleChildrenEntityCollection : EntityCollection
	{
		private readonly IReadOnlyList<Entity> _entities;

		/// <summary>
		/// The base receives an empty link array because items are read from _entities, not from
		/// Hierarchy.
		/// </summary>
		private SimpleChildrenEntityCollection(IReadOnlyList<Entity> entities) : base(Array.Empty<HierarchyEntity>())
		{
			_entities = entities ?? throw new ArgumentNullException(nameof(entities));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static EntityCollection Create(IReadOnlyList<Entity> entities)
		{
			if (!entities.IsNullOrEmptyReadOnlyCollection())
			{
				return new SimpleChildrenEntityCollection(entities);
			}

			return EntityCollection.Empty;
		}

		public sealed override IReadOnlyList<Entity> GetAllEntities()
		{
			List<Entity> result = new List<Entity>(_entities);

			FillAllEntities(result);

			return result;
		}

		public sealed override IReadOnlyList<HierarchyEntity> GetAllHierarchy()
			=> Array.Empty<HierarchyEntity>();

		public sealed override int Count
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _entities.Count;
		}

		public sealed override Entity this[int index]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _entities[index];
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
			=> _entities;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<Entity> GetEntities()
			=> _entities;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override IEnumerator<Entity> GetEnumerator()
			=> _entities.GetEnumerator();

		/// <summary>
		/// First adds all of a child's children as a block, then recurses into them. Descendants
		/// are collected only while each level's Children is also a simple children collection.
		/// </summary>
		private void FillAllEntities(List<Entity> result)
		{
			foreach (Entity entity in _entities)
			{
				if (entity.Children is SimpleChildrenEntityCollection simpleChildrenEntityCollection)
				{
					result.AddRange(simpleChildrenEntityCollection._entities);

					simpleChildrenEntityCollection.FillAllEntities(result);
				}
			}
		}
	}

	/// <summary>
	/// Parent side for the single-parent case, holding exactly one entity.
	/// </summary>
	internal sealed class SimpleParentsEntityCollection : EntityCollection
	{
		private readonly Entity _entity;

		private SimpleParentsEntityCollection(Entity entity) : base(Array.Empty<HierarchyEntity>())
		{
			_entity = entity ?? throw new ArgumentNullException(nameof(entity));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Entity Get()
			=> this._entity;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static EntityCollection Create(Entity entity)
		{
			if (entity is not null)
			{
				return new SimpleParentsEntityCollection(entity);
			}

			return EntityCollection.Empty;
		}

		/// <summary>
		/// Follows Entity.Parent until it is null. The list starts with the held parent itself,
		/// then its parent, and so on up the chain, so its length equals the chain length.
		/// </summary>
		public sealed override IReadOnlyList<Entity> GetAllEntities()
		{
			List<Entity> result = new List<Entity>();

			Entity entity = this._entity;

			while (entity is not null)
			{
				result.Add(entity);
				entity = entity.Parent;
			}

			return result;
		}

		public sealed override IReadOnlyList<HierarchyEntity> GetAllHierarchy()
			=> Array.Empty<HierarchyEntity>();

		/// <summary>
		/// Always 1, because the constructor refuses a null entity.
		/// </summary>
		public sealed override int Count => 1;

		public sealed override Entity this[int index]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => index != 0 ? throw new ArgumentOutOfRangeException() : this._entity;
		}

		/// <summary>
		/// Each call allocates a new one-item array holding the same entity.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
			=> new[] { _entity };

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<Entity> GetEntities()
			=> new[] { _entity };

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override IEnumerator<Entity> GetEnumerator()
			=> new Enumerator(_entity);

		/// <summary>
		/// Yields the held entity once. The first MoveNext sets _current to 0 and returns true, and
		/// the second sets it to 1 and returns false.
		/// </summary>
		private struct Enumerator : IEnumerator<Entity>
		{
			private readonly Entity _entity;
			private Int32 _current;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public Enumerator(Entity entity)
			{
				this._entity = entity;
				this._current = -1;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public Boolean MoveNext()
				=> ++_current < 1;

			public readonly Entity Current
			{
				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				get => _current < 1 ? _entity : throw new InvalidOperationException();
			}
			readonly Object IEnumerator.Current => _current < 1 ? _entity : throw new InvalidOperationException();
			void IEnumerator.Reset() => _current = -1;
			public readonly void Dispose() { }
		}
	}

	/// <summary>
	/// Flat list of entities with no hierarchy and no deep walk.
	/// </summary>
	internal sealed class SpecialEntityCollection : EntityCollection
	{
		private readonly IReadOnlyList<Entity> _entities;

		private SpecialEntityCollection(IReadOnlyList<Entity> entities) : base(Array.Empty<HierarchyEntity>())
		{
			_entities = entities ?? throw new ArgumentNullException(nameof(entities));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static EntityCollection Create(IReadOnlyList<Entity> entities)
		{
			if (!entities.IsNullOrEmptyReadOnlyCollection())
			{
				return new SpecialEntityCollection(entities);
			}

			return EntityCollection.Empty;
		}

		/// <summary>
		/// Returns the stored list itself rather than a copy, and no nested items are added.
		/// </summary>
		public sealed override IReadOnlyList<Entity> GetAllEntities()
			=> _entities;

		public sealed override IReadOnlyList<HierarchyEntity> GetAllHierarchy()
			=> Array.Empty<HierarchyEntity>();

		public sealed override int Count
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _entities.Count;
		}

		public sealed override Entity this[int index]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _entities[index];
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
			=> _entities;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal sealed override IReadOnlyList<Entity> GetEntities()
			=> _entities;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override IEnumerator<Entity> GetEnumerator()
			=> _entities.GetEnumerator();
	}
}

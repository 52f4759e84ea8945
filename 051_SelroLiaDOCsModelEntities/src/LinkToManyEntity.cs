/*
 * Holds a link to several plain entities as an array stored as passed in, without copying. Both
 * list accessors return that same array, typed as a read-only list. The single-entity and
 * hierarchy accessors throw NotSupportedException. Empty is one shared instance over an empty
 * array.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Entities
{
    internal sealed class LinkToManyEntity : LinkEntity
    {
        private readonly Entity[] _entities;

        public static LinkEntity Empty { get; } = new LinkToManyEntity(Array.Empty<Entity>());

        public LinkToManyEntity(Entity[] entities)
        {
            _entities = entities;
        }

        #region Overrides

        internal sealed override BaseEntity GetBaseEntity()
            => throw new NotSupportedException();

        internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
            => _entities;

        internal sealed override Entity GetEntity()
            => throw new NotSupportedException();

        internal sealed override IReadOnlyList<Entity> GetEntities()
            => _entities;

        internal sealed override HierarchyEntity GetHierarchyEntity()
            => throw new NotSupportedException();

        internal sealed override HierarchyEntity[] GetHierarchyEntities()
            => throw new NotSupportedException();

        #endregion
    }
}

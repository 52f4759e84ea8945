/*
 * Holds a link to at most one plain entity, possibly null. Single accessors return it directly,
 * including null. List accessors wrap it in a one-element array, or return an empty array when it
 * is null. Hierarchy accessors throw NotSupportedException, and Empty is a shared instance holding
 * null.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Entities
{
    internal sealed class LinkToOneEntity : LinkEntity
    {
        private readonly Entity _entity;

        public static LinkEntity Empty { get; } = new LinkToOneEntity(null);

        public LinkToOneEntity(Entity entity)
        {
            _entity = entity;
        }

        #region Overrides

        internal sealed override BaseEntity GetBaseEntity()
            => _entity;

        internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
        {
            // For a non-null entity each call builds a new array, so callers never share one list.
            return _entity != null
                ? new Entity[] { _entity }
                : Array.Empty<Entity>();
        }

        internal sealed override Entity GetEntity()
            => _entity;

        internal sealed override IReadOnlyList<Entity> GetEntities()
        {
            return _entity != null
                ? new Entity[] { _entity }
                : Array.Empty<Entity>();
        }

        internal sealed override HierarchyEntity GetHierarchyEntity()
            => throw new NotSupportedException();

        internal sealed override HierarchyEntity[] GetHierarchyEntities()
            => throw new NotSupportedException();

        #endregion
    }
}

/*
 * Holds a link to several hierarchy entities as an array kept as passed in. GetBaseEntities and
 * GetHierarchyEntities return that same array. Every single-entity accessor and the plain Entity
 * list throw NotSupportedException. Empty is one shared instance over an empty array.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Entities
{
    internal sealed class LinkToManyHierarchyEntity : LinkEntity
    {
        private readonly HierarchyEntity[] _hierarchyEntities;

        public static LinkEntity Empty { get; } = new LinkToManyHierarchyEntity(Array.Empty<HierarchyEntity>());

        public LinkToManyHierarchyEntity(HierarchyEntity[] hierarchyEntities)
        {
            _hierarchyEntities = hierarchyEntities;
        }

        #region Overrides

        internal sealed override BaseEntity GetBaseEntity()
            => throw new NotSupportedException();

        internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
            => _hierarchyEntities;

        internal sealed override Entity GetEntity()
            => throw new NotSupportedException();

        /// <summary>
        /// Even the list form of plain entities is refused, so callers must ask for hierarchy or
        /// base entities.
        /// </summary>
        internal sealed override IReadOnlyList<Entity> GetEntities()
            => throw new NotSupportedException();

        internal sealed override HierarchyEntity GetHierarchyEntity()
            => throw new NotSupportedException();

        internal sealed override HierarchyEntity[] GetHierarchyEntities()
            => _hierarchyEntities;

        #endregion
    }
}

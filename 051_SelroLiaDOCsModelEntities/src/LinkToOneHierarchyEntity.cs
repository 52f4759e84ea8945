/*
 * Holds a link to at most one hierarchy entity, possibly null. GetBaseEntity and
 * GetHierarchyEntity return it directly, including null. The two list accessors return a new
 * one-element array per call, or an empty array when it is null. The plain Entity accessors throw
 * NotSupportedException, and Empty is a shared instance holding null.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Entities
{
    internal sealed class LinkToOneHierarchyEntity : LinkEntity
    {
        private readonly HierarchyEntity _hierarchyEntity;

        public static LinkEntity Empty { get; } = new LinkToOneHierarchyEntity(null);

        public LinkToOneHierarchyEntity(HierarchyEntity hierarchyEntity)
        {
            _hierarchyEntity = hierarchyEntity;
        }

        #region Overrides

        internal sealed override BaseEntity GetBaseEntity()
            => _hierarchyEntity;

        internal sealed override IReadOnlyList<BaseEntity> GetBaseEntities()
        {
            return _hierarchyEntity != null
                ? new HierarchyEntity[] { _hierarchyEntity }
                : Array.Empty<HierarchyEntity>();
        }

        /// <summary>
        /// A held hierarchy entity is never returned through the plain Entity accessors.
        /// </summary>
        internal sealed override Entity GetEntity()
            => throw new NotSupportedException();

        internal sealed override IReadOnlyList<Entity> GetEntities()
            => throw new NotSupportedException();

        internal sealed override HierarchyEntity GetHierarchyEntity()
            => _hierarchyEntity;

        internal sealed override HierarchyEntity[] GetHierarchyEntities()
        {
            return _hierarchyEntity != null
                ? new HierarchyEntity[] { _hierarchyEntity }
                : Array.Empty<HierarchyEntity>();
        }

        #endregion
    }
}

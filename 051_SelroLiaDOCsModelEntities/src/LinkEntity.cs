/*
 * Abstract view of a link's loaded target, which a subclass holds as one entity or an array, of
 * plain or hierarchy entities. It is exposed through single and list accessors, and any accessor
 * for a shape the subclass does not hold throws NotSupportedException. LinkLoadedData carries a
 * required entity set and two flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Entities
{
    public abstract class LinkEntity
    {
        internal abstract BaseEntity GetBaseEntity();
        internal abstract IReadOnlyList<BaseEntity> GetBaseEntities();

        internal abstract Entity GetEntity();
        internal abstract IReadOnlyList<Entity> GetEntities();

        internal abstract HierarchyEntity GetHierarchyEntity();
        internal abstract HierarchyEntity[] GetHierarchyEntities();

        public override string ToString()
        {
            // For a to-one link this is 1, or 0 when it holds null.
            return $"Count: {GetBaseEntities().Count}";
        }
    }

    internal sealed class LinkLoadedData
    {
        public LinkLoadedData(EntitySet linkData, bool applyChildSettings, bool hasNewEntities = true)
        {
            LinkData = linkData ?? throw new ArgumentNullException(nameof(linkData));
            ApplyChildSettings = applyChildSettings;
            HasNewEntities = hasNewEntities;
        }

        public EntitySet LinkData { get; }
        public bool ApplyChildSettings { get; }
        public bool HasNewEntities { get; }

        public override string ToString() => LinkData.ToString();
    }
}

/*
 * Holds the inputs and intermediate results of one entity set load. The load settings, object
 * iterator, link settings, data parts and slave flag are fixed at construction, while the entity
 * and hierarchy mapping lists are assigned later through Set or Init.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal sealed class TempSetData
    {
        public TempSetData(Data.EntityLoadSettings settings,
            ObjectIterator iterator,
            IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList,
            List<DynamicDataSet> parts,
            bool isSlave)
        {
            Settings = settings;
            Iterator = iterator;
            LinkSettingsList = linkSettingsList;
            Parts = parts;
            IsSlave = isSlave;
        }

        public Data.EntityLoadSettings Settings { get; }

        public ObjectIterator Iterator { get; }

        public IReadOnlyCollection<EntityLinkLoadSettings> LinkSettingsList { get; }

        public List<DynamicDataSet> Parts { get; }

        /// <summary>
        /// Can be set from within the assembly, unlike the values supplied to the constructor.
        /// </summary>
        public int InitialPartsCount { get; internal set; }

        public bool IsSlave { get; }

        public List<EntityMapping> EntityTables { get; private set; }

        public List<HierarchyEntityMapping> HierarchyEntityTables { get; private set; }

        public void Set(List<EntityMapping> entityTables)
            => EntityTables = entityTables;

        public void Set(List<HierarchyEntityMapping> hierarchyEntityTables)
            => HierarchyEntityTables = hierarchyEntityTables;

        /// <summary>
        /// Replaces EntityTables with a new empty list, so it is non-null even before any entity
        /// table is added, and takes the given hierarchy tables.
        /// </summary>
        public void Init(List<HierarchyEntityMapping> hierarchyEntityTables)
        {
            EntityTables = new List<EntityMapping>();
            HierarchyEntityTables = hierarchyEntityTables;
        }
    }
}

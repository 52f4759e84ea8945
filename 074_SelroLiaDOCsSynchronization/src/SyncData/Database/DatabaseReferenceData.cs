/*
 * Groups the staged table data for one reference with, when it has a complex hierarchy, the data
 * of its hierarchy table, plus flags that say where hierarchy links are stored. Clearing it clears
 * both parts.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal sealed class DatabaseReferenceData
    {
        public DatabaseReferenceData(SyncDataReferenceInfo dataReferenceInfo, DynamicDataTable dataTable, TableInfo table, DynamicDataTable hierarchyDataTable, TableInfo hierarchyTable)
        {
            DataReferenceInfo = dataReferenceInfo ?? throw new ArgumentNullException(nameof(dataReferenceInfo));

            // The capacity matches how many objects the provider holds for this exact reference
            // info. For example, a matching reference with 40 objects gives 40; when no reference
            // matches, ReadPacketSize is used.
            int capacity = dataReferenceInfo.DataProvider.DataReferences.FirstOrDefault(r => ReferenceEquals(r.DataReferenceInfo, dataReferenceInfo))?.DataObjects.Count ?? dataReferenceInfo.DataProvider.Settings.ReadPacketSize;
            ObjectsData = DatabaseTableData.Create(dataReferenceInfo, dataTable, table, capacity);
            if (hierarchyDataTable != null && hierarchyTable != null)
            {
                if (dataReferenceInfo.DataHierarchyInfo is SyncDataComplexHierarchyInfo dataHierarchyInfo)
                {
                    // The same receiver key means the hierarchy lives in the object table itself.
                    // IsSelfTable is then set, and no separate HierarchyData is created.
                    if (Equals(dataReferenceInfo.ReceiverKey, dataHierarchyInfo.ReceiverKey))
                    {
                        IsSelfTable = true;
                    }
                    else
                    {
                        HierarchyData = new DatabaseTableData(hierarchyDataTable, hierarchyTable, capacity);
                        HierarchyRelationId = dataHierarchyInfo.RuleGuid.ToString();
                    }

                    // The direction flag is set in both the self-table case and the separate-table
                    // case.
                    HasChildrenHierarchy = dataHierarchyInfo.Direction == SyncDataHierarchyDirection.Children;
                }
            }

            // A self-table hierarchy leaves HierarchyData null, so this is false there. It is true
            // only for a separate table whose name differs from the object table's.
            HasHierarchyTable = HierarchyData != null && table.Name != hierarchyTable.Name;
        }

        public SyncDataReferenceInfo DataReferenceInfo { get; }

        public DatabaseTableData ObjectsData { get; }

        public DatabaseTableData HierarchyData { get; }

        public string HierarchyRelationId { get; }

        public bool HasHierarchyTable { get; }

        public bool IsSelfTable { get; }

        public bool HasChildrenHierarchy { get; }

        public void Clear()
        {
            ObjectsData.Clear();
            HierarchyData?.Clear();
        }

        public override string ToString() => ObjectsData.ToString();
    }
}

/*
 * Groups named DynamicDataTables under one set name and passes whole-set operations on to each
 * table: clearing rows, change brackets, optimization, and conversion to and from
 * System.Data.DataSet. A shared row Capacity, never below 0, is given to tables made by AddTable.
 * ClearRows reuses it, so cleared columns can keep their lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class DynamicDataSet
    {
        /// <summary>
        /// Initial row capacity for new tables; the Capacity setter keeps it at 0 or more.
        /// </summary>
        private int _capacity = 4;

        public DynamicDataSet(string name, List<DynamicDataTable> tables = null) : this(tables)
        {
            Name = name;
        }

        public DynamicDataSet(List<DynamicDataTable> tables = null)
        {
            // A null argument gives an empty list, so AddTable can add to a new set.
            Tables = tables ?? new List<DynamicDataTable>();
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual List<DynamicDataTable> Tables { get; set; }

        public Int32 Capacity
        {
            get => _capacity;
            set => _capacity = Math.Max(0, value);
        }

        /// <summary>
        /// The first table whose name matches exactly (ordinal comparison); null when none matches
        /// or Tables is null.
        /// </summary>
        public DynamicDataTable Find(String name)
        {
            return Tables?.FirstOrDefault(t => t.Name == name);
        }

        public override string ToString() => string.Format("{0} Tables: {1}", Name, Tables?.Count);

        public DynamicDataTable AddTable(String name, Int32 columnsCapacity = 4)
        {
            var dataTable = new DynamicDataTable(name, new List<DynamicDataColumn>(columnsCapacity)) { Capacity = _capacity };
            Tables.Add(dataTable);

            return dataTable;
        }

        public void Clear() => Tables?.Clear();

        /// <summary>
        /// The default of -1 never raises the stored capacity. A larger request raises it for good
        /// and a smaller one is ignored. Every table gets RowCount 0 and that capacity, and each
        /// column clears with it, keeping any list already big enough.
        /// </summary>
        public void ClearRows(int capacity = -1)
        {
            if (capacity > _capacity) _capacity = capacity;

            if (Tables == null)
                return;

            foreach (var dataTable in Tables)
            {
                dataTable.RowCount = 0;
                dataTable.Capacity = _capacity;

                if (dataTable.Columns == null)
                    continue;

                foreach (var dataColumn in dataTable.Columns)
                    dataColumn.ClearRows(_capacity);
            }
        }

        public void BeginChanges()
        {
            // A null table list is replaced by an empty one, which leaves no tables to notify.
            if (Tables == null)
            {
                Tables = new List<DynamicDataTable>();
                return;
            }

            // Null entries are skipped here, as in EndChanges, ConvertToDataSet and Optimize.
            foreach (var table in Tables.Where(t => t != null))
                table.BeginChanges();
        }

        public void EndChanges()
        {
            if (Tables == null) return;

            foreach (var table in Tables.Where(t => t != null))
                table.EndChanges();
        }

        public DataSet ConvertToDataSet()
        {
            var result = new DataSet();

            // An empty name keeps the DataSet's own default name.
            if (!String.IsNullOrEmpty(Name))
                result.DataSetName = Name;

            if (Tables != null)
            {
                foreach (var table in Tables.Where(t => t != null))
                    result.Tables.Add(table.ConvertToDataTable());
            }

            return result;
        }

        /// <summary>
        /// Null input gives null. Tables are converted in order and the set's name is kept.
        /// </summary>
        public static DynamicDataSet ConvertFrom(DataSet dataSet)
        {
            if (dataSet == null) return null;

            var dynamicDataTables = new List<DynamicDataTable>(dataSet.Tables.Count);

            foreach (DataTable table in dataSet.Tables)
                dynamicDataTables.Add(DynamicDataTable.ConvertFrom(table));

            return new DynamicDataSet(dataSet.DataSetName, dynamicDataTables);
        }

        /// <summary>
        /// Text dump of the set header followed by each table, separated by dashes, with null
        /// tables marked.
        /// </summary>
        public String GetDataVisualization()
        {
            var dataVisualization = new StringBuilder(8162);
            dataVisualization.AppendLine(String.Format("DataSet: '{0}' Tables: {1} Capacity: {2}", Name, Tables?.Count, Capacity));
            dataVisualization.AppendLine();
            if (Tables != null)
            {
                foreach (var table in Tables)
                {
                    dataVisualization.AppendLine("----------");
                    if (table == null)
                        dataVisualization.AppendLine("Null table").AppendLine();
                    else
                    {
                        table.GetDataVisualization(dataVisualization);
                        dataVisualization.AppendLine();
                    }
                }
            }

            return dataVisualization.ToString();
        }

        public void Optimize()
        {
            if (Tables == null) return;

            foreach (var table in Tables.Where(t => t != null))
                table.Optimize();
        }
    }
}

/*
 * Wraps one database's statistics as a tree node whose children are table nodes that can be
 * filtered by table name. The Items setter saves each assigned list in SourceItems as the
 * unfiltered copy. ApplyFilter writes only base.Items, so filtering never drops tables from
 * SourceItems. Setting TableNameFilter rebuilds the regex and immediately reapplies the filter.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerProfiler.UI;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class DatabaseTreeViewItem : TreeViewItemBase
    {
        private string _tableNameFilter;

        public virtual ToolkitDatabaseInformation Database { get; set; }

        public override string Description
        {
            get { return Database?.Database; }
            set { }
        }

        public string Annotation
        {
            get { return Database?.Annotation; }
            set { }
        }

        public long TotalChildReads { get; set; }

        public long TotalChildWrites { get; set; }

        /// <summary>
        /// Derived sum: 120 child reads and 30 child writes give 150. The setter ignores its value.
        /// </summary>
        public long TotalChildReadWrites
        {
            get { return TotalChildReads + TotalChildWrites; }
            set { }
        }

        public virtual ObservableCollection<TreeViewItemBase> SourceItems { get; set; }

        public override ObservableCollection<TreeViewItemBase> Items
        {
            get { return base.Items; }
            set
            {
                // Writing both keeps SourceItems as the full list that later filters start from.
                base.Items = value;
                SourceItems = value;
            }
        }

        public virtual long AbsoluteReadsRatio { get; set; }

        public virtual long AbsoluteWritesRatio { get; set; }

        internal Regex TableNameRegexFilter { get; private set; }

        public string TableNameFilter
        {
            get
            {
                return _tableNameFilter;
            }
            set
            {
                _tableNameFilter = value;
                // Null or empty text clears the regex, which makes ApplyFilter restore the full
                // list.
                TableNameRegexFilter = string.IsNullOrEmpty(_tableNameFilter) ? null : RegexHelper.ToRegex(value, true);
                ApplyFilter();
            }
        }

        public bool IsTableMatch(ToolkitTableInformation tableInfo)
        {
            // With no filter, or for a table without a name, the result is a match, so unnamed
            // tables are never hidden.
            if (TableNameRegexFilter == null || string.IsNullOrEmpty(tableInfo?.TableName))
                return true;
            else
                return TableNameRegexFilter.IsMatch(tableInfo.TableName);
        }
        
        public void ApplyFilter()
        {
            if (SourceItems == null)
                SourceItems = base.Items;

            if (TableNameRegexFilter == null)
                base.Items = SourceItems;
            else
                base.Items = new ObservableCollection<TreeViewItemBase>(SourceItems.Where(tableVm => IsTableMatch((tableVm as TableTreeViewItem).Table)));
        }
    }
}

/*
 * Exposes a list of Storage objects to data binding: List<Storage> holds the items, and
 * IBindingList lets a bound grid add rows and hear of changes. Only AddNew raises ListChanged by
 * itself. Add or Remove calls made through List<Storage> pass unannounced, so the caller must call
 * OnListChanged. Sorting, searching and indexes are not supported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SelroLia.DOCs.FileServerConfig;

namespace SelroLia.DOCs.ServerSetup
{
    /// <summary>
    /// The file server's storages as the storages page edits them: its grid adds rows to it, and
    /// the page tells the grid of the storages it adds or removes itself (OnListChanged).
    /// </summary>
    public class StorageCollection : List<Storage>, IBindingList
    {
        public StorageCollection()
        {
        }

        public StorageCollection(IEnumerable<Storage> storages)
            : base(storages)
        {
        }

        public event ListChangedEventHandler ListChanged;

        public void OnListChanged(ListChangedEventArgs e) => ListChanged?.Invoke(this, e);

        /// <summary>
        /// Appends a new Storage and reports it as ItemAdded at Count - 1, its index after Add. On
        /// an empty list that index is 0.
        /// </summary>
        object IBindingList.AddNew()
        {
            var storage = new Storage();
            Add(storage);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, Count - 1));
            return storage;
        }

        bool IBindingList.AllowNew => true;

        bool IBindingList.AllowEdit => true;

        bool IBindingList.AllowRemove => true;

        bool IBindingList.SupportsChangeNotification => true;

        bool IBindingList.SupportsSearching => false;

        bool IBindingList.SupportsSorting => false;

        bool IBindingList.IsSorted => false;

        PropertyDescriptor IBindingList.SortProperty => null;

        ListSortDirection IBindingList.SortDirection => ListSortDirection.Ascending;

        void IBindingList.AddIndex(PropertyDescriptor property)
        {
        }

        /// <summary>
        /// ApplySort, Find and RemoveSort throw, in line with SupportsSorting and SupportsSearching
        /// returning false. AddIndex and RemoveIndex do nothing.
        /// </summary>
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) => throw new NotSupportedException();

        int IBindingList.Find(PropertyDescriptor property, object key) => throw new NotSupportedException();

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
        }

        void IBindingList.RemoveSort() => throw new NotSupportedException();
    }
}

/*
 * Holds the server rows shown in the server tab and the currently selected row. Assigning a new
 * Items list or selection raises change notification through the base class. Adding to or removing
 * from the existing List does not.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.UI.Utils.Common.Helpers;

namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
    public class ServerTabViewModel : SupportMultithreadPropertyChanged
    {
        public ServerTabViewModel(IFifoActionExecutor wpfExecutor)
            : base(wpfExecutor)
        {
        }

        private List<ServerRowViewModel> _items;
        /// <summary>
        /// Replace the whole list to refresh the view, because List&lt;T&gt; raises no collection
        /// events.
        /// </summary>
        public List<ServerRowViewModel> Items
        {
            get { return _items; }
            set { SetPropertyValue(ref _items, value); }
        }
        
        private ServerRowViewModel _selectedItem;
        public ServerRowViewModel SelectedItem
        {
            get { return _selectedItem; }
            set { SetPropertyValue(ref _selectedItem, value); }
        }
    }
}

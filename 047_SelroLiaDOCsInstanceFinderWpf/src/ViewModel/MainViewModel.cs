/*
 * Root view model for the main window. It holds the tab collection, the client and server tab view
 * models, and command slots that other code assigns. It also keeps auto-refresh flags and tracks
 * whether server commands should show for the selected tab. Notifying properties go through
 * SetPropertyValue on the executor-backed base class.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.InstanceFinder.Wpf.Framework;
using SelroLia.DOCs.Model.InstanceFinder;
using SelroLia.DOCs.UI.Utils.Common.Helpers;

[assembly:InternalsVisibleTo("SelroLia.DOCs.InstanceFinder.Wpf.UnitTest")]
namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
    public class MainViewModel : SupportMultithreadPropertyChanged
    {
        public MainViewModel(IFifoActionExecutor wpfExecutor) : base(wpfExecutor)
        {
        }

        /// <summary>
        /// A getter-only property, so the collection instance never changes and tabs change only
        /// through Add and Remove.
        /// </summary>
        public ObservableCollection<TabViewModel> Tabs { get; } = new ObservableCollection<TabViewModel>();

        public ClientTabViewModel Clients
        {
            get;
            set;
        }

        public ServerTabViewModel Servers
        {
            get;
            set;
        }

        public DelegateCommand RefreshAll
        {
            get;
            set;
        }

        public DelegateCommand Elevate
        {
            get;
            set;
        }

        public DelegateCommand RunServerProfiler
        {
            get;
            set;
        }

        public DelegateCommand RunServerSetup
        {
            get;
            set;
        }

        public DelegateCommand MakeFullBackup
        {
            get;
            set;
        }

        /// <summary>
        /// A nullable flag that starts as true.
        /// </summary>
        private bool? _autoRefreshEnabled = true;
        /// <summary>
        /// Флаг установки автоматического обновления
        /// </summary>
        public bool? AutoRefreshEnabled
        {
            get { return _autoRefreshEnabled; }
            set => SetPropertyValue(ref _autoRefreshEnabled, value);
        }

        private bool _refreshLockedByError;
        public bool RefreshLockedByError
        {
            get { return _refreshLockedByError; }
            set { SetPropertyValue(ref _refreshLockedByError, value); }
        }

        private TabViewModel _selectedTab;
        public TabViewModel SelectedTab
        {
            get => _selectedTab;
            set
            {
                // SetPropertyValue returns true only when the value changed. Server commands are
                // visible when the selected tab's Content is the same object as Servers, compared
                // by reference.
                if(SetPropertyValue(ref _selectedTab, value))
                    IsServerCommandVisible = Servers == SelectedTab.Content;
            }
        }

        private bool _isServerCommandVisible;
        public bool IsServerCommandVisible
        {
            get { return _isServerCommandVisible; }
            set { SetPropertyValue(ref _isServerCommandVisible, value); }
        }
    }
}

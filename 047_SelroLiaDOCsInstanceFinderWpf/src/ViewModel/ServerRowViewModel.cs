/*
 * Row view model for one server instance. It carries descriptive strings, service state and status
 * flags, plus commands injected through the constructor. The descriptive properties are plain
 * auto-properties that raise no change notification, so the view sees changes only if the row is
 * rebuilt or the list is replaced. The commands are getter-only and fixed once the row is created.
 */
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.InstanceFinder.Wpf.Framework;
using SelroLia.DOCs.Model.InstanceFinder;

namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
    
    public class ServerRowViewModel : ProductRowViewModel
    {
        public ServerRowViewModel(VersionInfoViewModel versionInfoViewModel,
            IFifoActionExecutor wpfExecutor, 
            DelegateCommand startService,
            DelegateCommand stopService,
            DelegateCommand runServerProfiler,
            DelegateCommand runServerSetup,
            DelegateCommand makeFullBackup)
            : base(versionInfoViewModel, wpfExecutor)
        {
            // Commands are stored as passed in, and the row never builds its own.
            StartService = startService;
            StopService = stopService;
            RunServerProfiler = runServerProfiler;
            RunServerSetup = runServerSetup;
            MakeFullBackup = makeFullBackup;
            
        }

        public string ProductName
        {
            get;
            set;
        }

        public string InstanceName
        {
            get;
            set;
        }

        public string Port
        {
            get;
            set;
        }

        public string SqlServer
        {
            get;
            set;
        }

        public string Database
        {
            get;
            set;
        }

        public string Language
        {
            get;
            set;
        }

        public string SetupDirectory
        {
            get;
            set;
        }

        public string ServiceName
        {
            get;
            set;
        }

        public string ServiceExePath
        {
            get;
            set;
        }

        /// <summary>
        /// A plain auto-property, so a service state change is not pushed to bindings by this row.
        /// </summary>
        public ServiceState ServiceState
        {
            get;
            set;
        }

        public DelegateCommand StartService
        {
            get;
        }

        public DelegateCommand StopService
        {
            get;
        }

        public DelegateCommand RunServerProfiler
        {
            get;
        }
        
        public DelegateCommand RunServerSetup
        {
            get;
        }

        public DelegateCommand MakeFullBackup
        {
            get;
        }

        public bool CanStop
        {
            get;
            set;
        }

        public bool CanStart
        {
            get;
            set;
        }

        public bool IsExternal
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so null is a state distinct from false for this flag.
        /// </summary>
        public bool? HasExited
        {
            get;
            set;
        }

        public bool IsServicePathInSetupDirectory
        {
            get;
            set;
        }

        public bool IsSetupPathExist
        {
            get;
            set;
        }

        public bool IsDependency
        {
            get;
            set;
        }

        public bool IsServiceExePathExist
        {
            get;
            set;
        }
    }
}

/*
 * Holds the installed version, the file version and a nullable check result for one product row.
 * Each setter goes through SetPropertyValue on the executor-backed base class, so bindings are
 * notified of changes. Null for IsVersionOk is a value distinct from true and false.
 */
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.UI.Utils.Common.Helpers;

namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
    public class VersionInfoViewModel : SupportMultithreadPropertyChanged
    {
        public VersionInfoViewModel(IFifoActionExecutor wpfExecutor) : base(wpfExecutor)
        {
        }

        private string _installedVersion;
        public string InstalledVersion
        {
            get { return _installedVersion; }
            set { SetPropertyValue(ref _installedVersion, value); }
        }

        private string _fileVersion;
        public string FileVersion
        {
            get { return _fileVersion; }
            set { SetPropertyValue(ref _fileVersion, value); }
        }

        private bool? _isVersionOk;
        /// <summary>
        /// Nullable, so null stays distinguishable from false.
        /// </summary>
        public bool? IsVersionOk
        {
            get { return _isVersionOk; }
            set { SetPropertyValue(ref _isVersionOk, value); }
        }
    }
}

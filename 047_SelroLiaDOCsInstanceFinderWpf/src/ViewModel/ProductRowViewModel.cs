/*
 * Base class for product rows that holds a version-info view model and passes the UI executor to
 * the notifying base. Its constructor is protected, so only derived rows can create instances.
 */
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.UI.Utils.Common.Helpers;

namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
    public class ProductRowViewModel : SupportMultithreadPropertyChanged
    {
        protected ProductRowViewModel(VersionInfoViewModel versionInfo, IFifoActionExecutor wpfexecutor)
            : base(wpfexecutor)
        {
            VersionInfo = versionInfo;
        }

        /// <summary>
        /// Getter-only, so it is fixed at construction.
        /// </summary>
        public VersionInfoViewModel VersionInfo
        {
            get;
        }
    }
}

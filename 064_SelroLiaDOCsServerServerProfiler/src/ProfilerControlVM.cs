/*
 * Base class for profiler panel view models. It carries a name, a dispatcher, a panel type and a
 * system flag, all set at construction, plus an empty virtual Dispose that subclasses override and
 * call.
 */
using System.Windows.Threading;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class ProfilerControlVM : ViewModelBase, System.IDisposable
    {
        #region Constructors

        public ProfilerControlVM(string name, Dispatcher dispatcher, ProfilerControlVMType vmType, bool isSystem = false)
        {
            Name = name;
            Dispatcher = dispatcher;
            ViewModelType = vmType;
            IsSystem = isSystem;
        }

        #endregion


        #region Public Properties

        public bool IsSystem { get; set; }

        public ProfilerControlVMType ViewModelType { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The dispatcher passed in by the creator; this class only stores it.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        #endregion

        #region IDisposable Members

        public virtual void Dispose()
        {
        }

        #endregion

    }
}

/*
 * Base for view models whose setters may run on any thread. SetPropertyValue stores the value
 * under a per-instance lock. Unless SuppressNotifications is set, OnPropertyChanged then queues
 * the PropertyChanged raise on the injected executor. Handlers therefore run from that executor
 * rather than on the setter's thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers {
	public abstract class SupportMultithreadPropertyChanged : INotifyPropertyChanged {
		protected readonly IFifoActionExecutor WpfExecutor;
		protected SupportMultithreadPropertyChanged(IFifoActionExecutor wpfExecutor) {
            WpfExecutor = wpfExecutor;
        }

        public event PropertyChangedEventHandler PropertyChanged;
		protected bool SuppressNotifications { get; set; }

		private readonly object _syncRoot = new object();
        protected bool SetPropertyValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = "") {
            if (object.Equals(storage, value))
                return false;
            // The first comparison skips the lock for unchanged values. The second repeats it
            // inside the lock because another thread may have stored the same value in between.
            lock (_syncRoot) {
                if (object.Equals(storage, value))
                    return false;
                storage = value;
            }
            if (propertyName != null && !SuppressNotifications) {
                OnPropertyChanged(propertyName);
            }
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            WpfExecutor.Add(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
		}

		/// <summary>
		/// Первоначальное получение всех свойств объекта, а также их обновление
		/// </summary>
		public virtual void RefreshAllProperties() {
			OnPropertyChanged(string.Empty);
		}
    }
}

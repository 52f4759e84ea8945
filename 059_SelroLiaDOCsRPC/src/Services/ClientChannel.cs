/*
 * Abstract client-side channel for one service: subclasses implement connection state, liveness
 * checks and open and close, and raise Restore, Closed and Faulted through the protected helpers.
 * This base keeps the operation timeout and a one-time dispose guard. ServiceClient disposes the
 * channel through the internal Dispose.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Services
{
    public abstract class ClientChannel
    {
        protected ClientChannel(ServiceInfo info)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));
            this.Info = info;
        }

        public ServiceInfo Info { get; }

        /// <summary>
        /// Starts at one minute; since the field is private, the setter is the only other path that
        /// changes it.
        /// </summary>
        private TimeSpan _operationTimeout = new TimeSpan(0, 1, 0);
        private volatile bool _isDisposed = false;

        public virtual TimeSpan OperationTimeout
        {
            get => _operationTimeout;
            set
            {
                // Negative spans throw with the value as the message; TimeSpan.MaxValue is stored
                // as TimeSpan.Zero, so setting MaxValue reads back as 00:00:00, while zero stays
                // zero.
                if (value.Ticks < 0)
                    throw new InvalidOperationException(value.ToString());
                if (value == TimeSpan.MaxValue)
                    value = TimeSpan.Zero;
                _operationTimeout = value;
            }
        }

        public abstract String EndpointAddress { get; }
        public abstract ServiceState State { get; }
        public abstract bool IsConnected { get; }
        public abstract bool SupportRestore { get; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsDisposed => _isDisposed;

        public abstract bool IsAlive();
        public abstract ValueTask<bool> IsAliveAsync();

        public abstract void Open();
        public abstract ValueTask OpenAsync();

        public abstract void Close();
        public abstract ValueTask CloseAsync();

        public event EventHandler Restore;
        public event EventHandler Closed;
        public event EventHandler Faulted;

        protected void RaiseRestore()
        {
            this.Restore?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseClosed()
        {
            this.Closed?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseFaulted()
        {
            this.Faulted?.Invoke(this, EventArgs.Empty);
        }

        protected abstract void OnDispose();

        internal void Dispose()
        {
            if (_isDisposed)
                return;
            // The flag is set before OnDispose runs, so a second call returns at once even when
            // the first OnDispose threw; exceptions from OnDispose are swallowed.
            _isDisposed = true;
            try
            {
                this.OnDispose();
            }
            catch
            {
            }
        }

        public override String ToString()
        {
            return $"{this.Info} {this.State}";
        }
    }
}

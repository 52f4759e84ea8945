/*
 * Base for preview-side sessions bound to one control. It stores an id, the control, a callback
 * and a SessionData, and lets subclasses react to data replacement through OnSessionDataChanged.
 * Start and End wrap StartImpl and EndImpl so that each runs only when the started state actually
 * changes. Equality and the hash code depend only on Control, so two sessions on the same control
 * count as equal in hashed collections.
 */
using System;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    internal abstract class Session
    {
        /// <summary>
        /// Set while OnSessionDataChanged runs, so a handler that assigns Data again gets an
        /// InvalidOperationException instead of recursing.
        /// </summary>
        private bool _dataChanging;
        private SessionData _data;

        public Session(Guid sessionId, object control, SessionData data, CallbackWrapper callback)
        {
            // Control is required because equality and hashing are built on it.
            if (control == null)
                throw new ArgumentNullException("control");
            this.SessionId = sessionId;
            this.Control = control;
            this._data = data;
            this.Callback = callback;
        }

        public Guid SessionId { get; private set; }

        public object Control { get; private set; }

        public CallbackWrapper Callback { get; set; }

        public SessionCollection OwnerCollection { get; set; }

        public SessionData Data
        {
            get { return this._data; }
            private set
            {
                if (this._dataChanging) throw new InvalidOperationException("Recursive call isn't allowed");
                // Assigning the same instance does nothing, so no change notification fires.
                if (ReferenceEquals(this._data, value))
                    return;
                this._dataChanging = true;
                // The old data is kept so the handler receives both the old and the new data.
                SessionData oldData = this._data;
                this._data = value;
                this.OnSessionDataChanged(oldData, this._data);
                this._dataChanging = false;
            }
        }

        protected virtual void OnSessionDataChanged(SessionData oldData, SessionData newData)
        {
        }

        public virtual void ChangeData(SessionData data)
        {
            this.Data = data;
        }

        public sealed override bool Equals(object obj)
        {
            if (obj == null) return false;
            Session other = (Session) obj;
            return this.Control == other.Control;
        }

        public sealed override int GetHashCode()
        {
            return this.Control.GetHashCode() ^ typeof(Session).GetHashCode();
        }

        public bool IsStarted { get; private set; }

        /// <summary>
        /// Calling Start twice runs StartImpl only once. IsStarted is set after StartImpl returns,
        /// so if StartImpl throws, the session stays not started.
        /// </summary>
        public void Start()
        {
            if (IsStarted)
                return;

            StartImpl();
            IsStarted = true;
        }

        /// <summary>
        /// End does nothing unless the session was started, so calling it repeatedly or before
        /// Start has no effect.
        /// </summary>
        public void End()
        {
            if (!IsStarted)
                return;

            EndImpl();
            IsStarted = false;
        }

        protected abstract void StartImpl();

        protected abstract void EndImpl();
    }
}

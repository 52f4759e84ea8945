/*
 * Gives view models a base that stores property values, skips unchanged ones and raises
 * PropertyChanged, optionally sending the event to the UI thread through the shared dispatcher
 * service. Notifications can be muted in two ways. A session without property names sets a flag
 * that stops SetPropertyValue from raising anything. A session with names records a raiser per
 * property, so OnPropertyChanged queues the change in that raiser instead of raising it. The
 * queued calls run when the caller disposes the raiser, which should happen after the session
 * itself is disposed, or the calls find the property still muted.
 */
namespace SelroLia.DOCs.UI.Utils.Common.PropertyChanged {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using IoC.DispatcherService;
    using DOCs.Common.Extensions;
    using static Services;
    /// <summary>
    /// Gives the base type a fixed XML type name and namespace for XmlSerializer.
    /// </summary>
    [XmlType(Namespace = "SelroLia.DOCs.UI.Utils.Common.PropertyChanged", TypeName = "SupportPropertyChanged")]
    public abstract class SupportPropertyChanged : INotifyPropertyChanged {
        #region SuppressNotifications
        private readonly object _suppressedPropertiesLock = new object();
        /// <summary>
        /// Maps a property name to the raisers of the open sessions muting it; it is null while no
        /// named session is open, which lets OnPropertyChanged skip the lock.
        /// </summary>
        private Dictionary<string, List<SuppressedNotificationsRaiser>> _suppressedProperties;

        /// <summary>
        /// Set by a session with no property names; only SetPropertyValue reads it, so
        /// OnPropertyChanged and RefreshProperty still raise while it is true, and changes made
        /// meanwhile are dropped rather than deferred.
        /// </summary>
        protected bool SuppressNotifications { get; set; }

        /// <summary>
        /// Класс-оболочка, сеанса подавления уведомлений.
        /// </summary>
        public sealed class SuppressNotificationSession : IDisposable {

            private readonly SuppressedNotificationsRaiser _raiser;
            private readonly SupportPropertyChanged _item;
            private readonly string[] _properties;

            /// <summary>
            /// Объект, сеанса подавления уведомлений. При вызове метода Dispose подавление снимается.
            /// </summary>
            /// <param name="raiser">Объект, который при вызове его метода Dispose вызовет отложенные уведомления об изменении свойства</param>
            /// <param name="item">Элемент, для которого подавляются уведомления.</param>
            /// <param name="properties">Наименования свойств, для которых подавляются уведомления. Если параметр не указан или имеет значение NULL - подавляются уведомления для всех свойств.</param>
            public SuppressNotificationSession(SuppressedNotificationsRaiser raiser, SupportPropertyChanged item, params string[] properties) {
                _item = item;
                _raiser = raiser;
                _properties = properties;

                // No names means muting the whole object; the raiser is not used in that case.
                if ((_properties == null) || (_properties.Length == 0)) {
                    _item.SuppressNotifications = true;
                } else {
                    // Each name gets the raiser added to its list; a null raiser from the shorter
                    // constructor is stored too, and OnPropertyChanged then swallows the change
                    // for that session without queuing it.
                    _item.AddSuppressedPropertiesNotification(_properties, raiser);
                }
            }

            /// <summary>
            /// Объект, сеанса подавления уведомлений. При вызове метода Dispose подавление снимается.
            /// </summary>
            /// <param name="item">Элемент, для которого подавляются уведомления.</param>
            /// <param name="properties">Наименования свойств, для которых подавляются уведомления. Если параметр не указан или имеет значение NULL - подавляются уведомления для всех свойств.</param>
            public SuppressNotificationSession(SupportPropertyChanged item, params string[] properties)
                : this(null, item, properties) {
            }

            /// <summary>
            /// Undoes what the constructor did, using the same property array; it does not dispose
            /// the raiser, which stays with the caller.
            /// </summary>
            public void Dispose() {
                if ((_properties == null) || (_properties.Length == 0)) {
                    _item.SuppressNotifications = false;
                } else {
                    _item.RemoveSuppressedPropertiesNotification(_properties, _raiser);
                }
            }
        }

        /// <summary>
        /// Объект вызывает всех подписчиков на обновление свойства, отложенных во время сеанса подавления уведомлений об изменении свойства.
        /// </summary>
        public sealed class SuppressedNotificationsRaiser : IDisposable {
            /// <summary>
            /// Keyed by item and property, so a property set three times during a session yields
            /// one deferred notification, and one raiser can serve several items.
            /// </summary>
            private readonly Dictionary<(SupportPropertyChanged item, string propertyName), Action> _notifications = new Dictionary<(SupportPropertyChanged item, string propertyName), Action>();

            public void AddAction(SupportPropertyChanged item, string propertyName, Action action) {
                _notifications[(item, propertyName)] = action;
            }
            /// <summary>
            /// Runs each queued notification, then empties the map so a second Dispose raises
            /// nothing.
            /// </summary>
            public void Dispose() {
                _notifications.Values.ForEach(action => action());
                _notifications.Clear();
            }
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// Keeps event subscribers out of binary serialization of the backing field.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Derived types override this to send every SetPropertyValue call down the UI-thread path.
        /// </summary>
        protected virtual bool UseUiThread => false;

        #endregion

        /// <summary>
        /// Returns whether the value changed: with storage 5 and value 5 it returns false and
        /// raises nothing; with value 6 it stores 6, returns true and raises unless the whole
        /// object is muted or propertyName is null.
        /// </summary>
        protected bool SetPropertyValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = "", bool useUiThread = false) {
            useUiThread |= UseUiThread;
            if (ProcessValueSetter(ref storage, value, useUiThread)) {
                if (propertyName != null && !SuppressNotifications) {
                    OnPropertyChanged(propertyName, useUiThread);
                }
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// On the UI-thread path the compare-and-assign runs under one static lock shared by all
        /// instances, then recurses with false to do the plain comparison; the event itself is
        /// raised outside the lock.
        /// </summary>
        private static bool ProcessValueSetter<T>(ref T storage, T value, bool useUiThread) {
            if (useUiThread) {
                lock (_syncRoot) {
                    return ProcessValueSetter(ref storage, value, false);
                }
            } else {
                // This resolves to object.Equals, so value types are boxed and null on both sides
                // counts as equal.
                if (Equals(storage, value)) {
                    return false;
                } else {
                    storage = value;
                    return true;
                }
            }
        }
        private static readonly object _syncRoot = new object();

        protected void OnPropertyChanged(string propertyName, bool useUiThread = false) {
            IDispatcherService dispatcherService = DispatcherService;
            // The dispatcher is read once; on the UI-thread path a missing dispatcher throws, and
            // a call from another thread is re-posted through Run with the flag kept, so the rest
            // of the method runs on the UI thread.
            if (useUiThread) {
                if (dispatcherService == null)
                    throw new InvalidOperationException("Dispatcher must be not null");

                if (!dispatcherService.IsUIThread) {
                    dispatcherService.Run(() => OnPropertyChanged(propertyName, true));
                    return;
                }
            }
            // Cheap check without the lock, repeated inside because a session may close in
            // between.
            if (_suppressedProperties != null) {
                lock (_suppressedPropertiesLock) {
                    if ((_suppressedProperties != null) && _suppressedProperties.TryGetValue(propertyName, out var suppressNotificationSessions)) {
                        // Each non-null raiser muting this property gets a deferred call to this
                        // method without the UI-thread flag, and the event is not raised now, even
                        // when every raiser in the list is null.
                        suppressNotificationSessions.SkipNulls().ForEach(x => x.AddAction(this, propertyName, () => OnPropertyChanged(propertyName)));
                        return;
                    }
                }
            }

            // A derived type can veto the event by returning false, which also skips
            // AfterPropertyChange.
            if (!BeforePropertyChange(propertyName))
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            AfterPropertyChange(propertyName);
        }
        protected virtual bool BeforePropertyChange(string propertyName) => true;
        protected virtual void AfterPropertyChange(string propertyName) { }

        /// <summary>
        /// Первоначальное получение всех свойств объекта, а также их обновление
        /// </summary>
        public virtual void RefreshAllProperties() {
            // Goes through the same suppression and dispatch checks as a single property, under an
            // empty name.
            OnPropertyChanged(string.Empty);
        }

        public void RefreshProperty(string propertyName) {
            OnPropertyChanged(propertyName);
        }

        private void AddSuppressedPropertiesNotification(string[] properties, SuppressedNotificationsRaiser raiser) {
            if ((properties == null) || (properties.Length == 0)) return;
            lock (_suppressedPropertiesLock) {
                // Created lazily by the first named session.
                if (_suppressedProperties == null)
                    _suppressedProperties = new Dictionary<string, List<SuppressedNotificationsRaiser>>();
                // The list keeps one entry per session per property, so several sessions on one
                // property each collect the change.
                properties.ForEach(x => _suppressedProperties.GetOrAdd(x, () => new List<SuppressedNotificationsRaiser>()).Add(raiser));
            }
        }

        private void RemoveSuppressedPropertiesNotification(string[] properties, SuppressedNotificationsRaiser raiser) {
            if ((properties == null) || (properties.Length == 0)) return;
            if (_suppressedProperties == null) return;
            lock (_suppressedPropertiesLock) {
                // The indexer expects each name to have been registered by
                // AddSuppressedPropertiesNotification; List.Remove drops one entry, matching the
                // one entry added per name.
                properties.ForEach(x => _suppressedProperties[x].Remove(raiser));
                // ToArray snapshots the empty entries first, because removing keys while
                // enumerating the dictionary would throw.
                _suppressedProperties.Where(x => x.Value.Count == 0).ToArray().ForEach(x => _suppressedProperties.Remove(x.Key));
                // Reset to null so OnPropertyChanged skips the lock again.
                if (_suppressedProperties.Count == 0)
                    _suppressedProperties = null;
            }
        }
    }
}

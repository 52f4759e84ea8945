/*
 * Process-wide observer hub for selection changes. Observers subscribe through the singleton
 * Instance, and SelectedObjectChangedMessage.Notify calls SelectedObjectChanged. Only observers
 * whose SessionId matches receive a new SelectedObjectChangedArgs. Disposing the object returned
 * by Subscribe removes that observer again.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Payload handed to observers; SelectedObject is set once and is never checked for null.
    /// </summary>
    public class SelectedObjectChangedArgs
    {
        public SelectedObjectChangedArgs(CADObjectInfo selectedObject)
        {
            SelectedObject = selectedObject;
        }

        public CADObjectInfo SelectedObject { get; private set; }
    }

    public class SelectedObjectChangedEventProvider : ISessionStateProvider<SelectedObjectChangedArgs>
    {
        /// <summary>
        /// Created on the first read of Instance and never reset afterwards.
        /// </summary>
        private static SelectedObjectChangedEventProvider _instance;
        private readonly List<ISessionStateObserver<SelectedObjectChangedArgs>> _observers;

        private SelectedObjectChangedEventProvider()
        {
            _observers = new List<ISessionStateObserver<SelectedObjectChangedArgs>>();
        }

        public static SelectedObjectChangedEventProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SelectedObjectChangedEventProvider();
                }

                return _instance;
            }
        }

        public IDisposable Subscribe(ISessionStateObserver<SelectedObjectChangedArgs> observer)
        {
            // The same observer can be added more than once; it is then notified once for each
            // registration.
            _observers.Add(observer);
            // Each Dispose call on the returned object removes one registration of the observer.
            return new Unsubscriber(observer, this);
        }

        internal void SelectedObjectChanged(Guid sessionId, CADObjectInfo selectedObject)
        {
            _observers.ForEach(observer =>
            {
                // Example: with observers registered for sessions A and B, a change reported for A
                // reaches only A's observer.
                if (observer.SessionId == sessionId)
                {
                    observer.OnStateChanged(new SelectedObjectChangedArgs(selectedObject));
                }
            });
        }

        /// <summary>
        /// Отподписчик
        /// </summary>
        private class Unsubscriber : IDisposable
        {
            private ISessionStateObserver<SelectedObjectChangedArgs> _observer;
            private SelectedObjectChangedEventProvider _provider;

            public Unsubscriber(ISessionStateObserver<SelectedObjectChangedArgs> observer, SelectedObjectChangedEventProvider provider)
            {
                if (observer == null)
                {
                    throw new ArgumentNullException("observer");
                }

                if (provider == null)
                {
                    throw new ArgumentNullException("provider");
                }

                _observer = observer;
                _provider = provider;
            }

            public void Dispose()
            {
                // List.Remove drops the first matching entry; once no registration is left, a
                // repeated Dispose changes nothing.
                _provider._observers.Remove(_observer);
            }
        }
    }
}

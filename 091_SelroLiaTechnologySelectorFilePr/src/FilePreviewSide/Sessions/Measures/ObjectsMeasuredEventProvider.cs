/*
 * Delivers measurement events to observers by session id. ObjectsMeasuredMessage.Notify calls
 * ObjectsMeasured on the shared Instance, which passes the args to each subscribed observer whose
 * SessionId matches.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide.Sessions.Measures
{
    public class ObjectsMeasuredEventProvider : ISessionStateProvider<ObjectsMeasuredEventArgs>
    {
        /// <summary>
        /// Lazy creates the shared instance on first access, but the public constructor still
        /// allows separate instances with their own observer lists.
        /// </summary>
        private static readonly Lazy<ObjectsMeasuredEventProvider> _instance =
            new Lazy<ObjectsMeasuredEventProvider>(() => new ObjectsMeasuredEventProvider());

        private ICollection<ISessionStateObserver<ObjectsMeasuredEventArgs>> _observers;

        public static ObjectsMeasuredEventProvider Instance => _instance.Value;

        public ObjectsMeasuredEventProvider()
        {
            this._observers = new List<ISessionStateObserver<ObjectsMeasuredEventArgs>>();
        }

        internal void ObjectsMeasured(
            Guid sessionId,
            ObjectsMeasuredEventArgs args)
        {
            // An observer subscribed twice is notified twice, and an observer with another session
            // id is skipped.
            foreach (ISessionStateObserver<ObjectsMeasuredEventArgs> observer in this._observers)
                if (observer.SessionId == sessionId)
                    observer.OnStateChanged(args);
        }

        public IDisposable Subscribe(
            ISessionStateObserver<ObjectsMeasuredEventArgs> observer)
        {
            this._observers.Add(observer);
            // No handle is returned, so observers leave by calling Unsubscribe.
            return null;
        }

        public void Unsubscribe(
            ISessionStateObserver<ObjectsMeasuredEventArgs> observer)
        {
            // List.Remove drops only the first occurrence of the observer.
            this._observers.Remove(observer);
        }
    }
}

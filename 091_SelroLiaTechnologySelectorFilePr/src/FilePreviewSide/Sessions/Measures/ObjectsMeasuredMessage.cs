/*
 * Serializable carrier for a session id and measurement event args. When Notify runs on the
 * receiving side, it hands them to ObjectsMeasuredEventProvider.Instance, which routes them to
 * observers of that session.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide.Sessions.Measures
{
    [Serializable]
    public class ObjectsMeasuredMessage : BaseFilePreviewMessage
    {
        private readonly ObjectsMeasuredEventArgs _args;

        public ObjectsMeasuredMessage(Guid sessionId, ObjectsMeasuredEventArgs args)
            : base(sessionId)
        {
            this._args = args;
        }

        protected internal override void Notify()
        {
            ObjectsMeasuredEventProvider.Instance.ObjectsMeasured(SessionId, this._args);
        }
    }
}

/*
 * Serializable message that, unlike the other FilePreview messages, carries a real session id.
 * When Notify runs, it forwards the id and the selected object to the
 * SelectedObjectChangedEventProvider singleton, which notifies the matching observers.
 */
using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class SelectedObjectChangedMessage : BaseFilePreviewMessage
    {
        public SelectedObjectChangedMessage(Guid sessionId, CADObjectInfo selectedObject) : base(sessionId)
        {
            SelectedObject = selectedObject;
        }

        public CADObjectInfo SelectedObject { get; private set; }

        protected internal override void Notify()
        {
            SelectedObjectChangedEventProvider.Instance.SelectedObjectChanged(SessionId, SelectedObject);
        }
    }
}

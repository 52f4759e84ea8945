/*
 * Event arguments that wrap one untyped payload, set once in the constructor and read-only
 * afterwards.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    public class CADControlCustomEventArgs : EventArgs
    {
        public CADControlCustomEventArgs(object eventData)
        {
            EventData = eventData;
        }

        public object EventData { get; private set; }
    }
}

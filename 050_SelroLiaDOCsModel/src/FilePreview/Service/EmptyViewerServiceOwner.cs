/*
 * Placeholder IViewerServiceOwner that has no control, does not support async mode, and rejects
 * preview requests.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.Service
{
    public sealed class EmptyViewerServiceOwner : IViewerServiceOwner
    {
        public bool AsyncModeSupported => false;
        public void DoShowPreview(bool async)
        {
            throw new NotSupportedException();
        }

        public object Control => null;
    }
}

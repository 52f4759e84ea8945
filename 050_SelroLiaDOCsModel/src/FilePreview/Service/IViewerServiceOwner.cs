namespace SelroLia.DOCs.Model.FilePreview.Service
{
    /// <summary>
    /// Owner of a viewer control that shows a preview, asynchronously when it supports that.
    /// </summary>
    public interface IViewerServiceOwner
    {
        bool AsyncModeSupported { get; }
        object Control { get; }
        void DoShowPreview(bool executeAsynchronously);
    }
}

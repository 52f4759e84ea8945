namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// ISupportPrint already comes through IFilePreviewControl; naming it again changes nothing.
    /// </summary>
    public interface IInteractiveFilePreviewControl : IFilePreviewControl, ISupportPrint
    {
        bool IsDocumentChanged();
        void SaveChanges();
        /// <summary>
        /// Просмотр виртуальной сборки контрола T-FLEX CAD.
        /// </summary>
        void ShowVirtualAssembly(ShowFileContext showFileContext);
    }
}

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Callback that receives the IFilePreviewContext of the file that was shown.
    /// </summary>
    public delegate void FileShownHandler(IFilePreviewContext context);
}

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Counts a file's preview pages and returns the image bytes of one page, chosen by index.
    /// </summary>
    public interface IFilePreviewManager
    {
        int GetImagePageCount(string filePath);
        byte [] GetPreviewImage( string filePath , int pageIndex );
        bool IsInstalledPreviewProgram(bool isAnyCPUMode);
    }
}

/*
 * A control that shows a file, optionally with a context or parameters, and saves it to another
 * path; printing comes from ISupportPrint.
 */
namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    public interface IFilePreviewControl : ISupportPrint
    {
        void ShowFile(string fileName);
        void ShowFile(string fileName, object context);
        void ShowFileWithParameters(string fileName, string parameters);
        bool SaveAs(string filePath);
        string FilePreviewInformation { get; }
        bool SupportsSaving { get; }
    }
}

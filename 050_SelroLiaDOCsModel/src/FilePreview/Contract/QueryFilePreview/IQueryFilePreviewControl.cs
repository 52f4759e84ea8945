/*
 * Runs a document request, returns a bool and reports the request id through an out parameter.
 */
namespace SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview
{
    public interface IQueryFilePreviewControl : IFilePreviewControl, ISupportPrint
    {
        bool ExecuteDocumentRequest(FilePreviewRequest request, out string requestId);
    }
}

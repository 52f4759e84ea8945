namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Tells whether the document of a file object can be edited.
    /// </summary>
    public interface IFileObjectEditingState
    {
        bool CanEditDocument { get; }
    }
}

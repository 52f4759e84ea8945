namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// A print action plus a CanPrint flag that callers can set.
    /// </summary>
    public interface ISupportPrint
    {
        void Print();
        bool CanPrint { get; set; }
    }
}

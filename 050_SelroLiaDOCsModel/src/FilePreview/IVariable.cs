namespace SelroLia.DOCs.Model.FilePreview
{
    /// <summary>
    /// A named variable with both a text and a real value slot, an IsText flag and a comment.
    /// </summary>
    public interface IVariable
    {
        string Name { get; set; }
        string TextValue { get; set; }
        double RealValue { get; set; }
        bool IsText { get; set; }
        string Comment { get; set; }
    }
}

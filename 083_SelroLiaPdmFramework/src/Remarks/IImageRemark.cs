namespace SelroLia.PdmFramework.Remarks
{
    /// <summary> Image remark: a remark on an image, made by IRemarksReference.AddImageRemark. </summary>
    public interface IImageRemark : IRemark
    {
    }
}

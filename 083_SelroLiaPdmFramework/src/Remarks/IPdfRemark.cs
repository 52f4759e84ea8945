namespace SelroLia.PdmFramework.Remarks
{
    /// <summary> PDF remark: a remark whose data is XML text (IRemarksReference.AddRemark with xmlData). </summary>
    public interface IPdfRemark : IRemark
    {
    }
}

namespace SelroLia.PdmFramework.Remarks
{
    /// <summary> CAD remark: a remark whose data is binary (IRemarksReference.AddRemark with binaryData). </summary>
    public interface ICadRemark : IRemark
    {
    }
}

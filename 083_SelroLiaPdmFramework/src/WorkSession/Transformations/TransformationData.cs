namespace SelroLia.PdmFramework.WorkSession.Transformations
{
    /// <summary>
    /// Placement of a work session item in the assembly (IWorkObjectItem.TransformationData).
    /// </summary>
    public class TransformationData
    {
    }
}

namespace SelroLia.PdmFramework.Nomenclature
{
    /// <summary>
    /// Identifier of a CAD object that a nomenclature tree node stands for. Implementations are
    /// compared by Equals and written to the tree's XML by their own type (XmlSerializer).
    /// </summary>
    public interface ICADObjectIdentifier
    {
    }
}

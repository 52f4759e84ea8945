/*
 * Describes a CAD object by its id, its names and its type. Accept passes the object to an
 * ICadObjectVisitor so the visitor can act on its concrete kind.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    public interface ICADObject
    {
        uint ID { get; }
        string Name { get; }
        string DisplayName { get; }
        CADObjectTypes CADType { get; }
        string GetSearchIdentifier();

        void Accept(ICadObjectVisitor visitor);
    }
}

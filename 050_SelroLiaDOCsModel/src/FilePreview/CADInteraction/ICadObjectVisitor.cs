/*
 * Visitor with one Visit overload for each CAD object kind, reached through ICADObject.Accept.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    public interface ICadObjectVisitor
    {
        void Visit(CADArea cadObject);
        void Visit(CADRoughness cadObject);
        void Visit(CADText cadObject);
        void Visit(CADDim cadObject);
        void Visit(CADFragment cadObject);
    }
}

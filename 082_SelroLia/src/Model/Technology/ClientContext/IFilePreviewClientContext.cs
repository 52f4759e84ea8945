/*
 * Captures how file preview differs per client: a context number, a preview key, and how a CAD
 * object's property value is read.
 */
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Model.Technology.References;
using CADObject = SelroLia.Model.Technology.References.CADObject;

namespace SelroLia.Model.Technology.ClientContext
{
    public interface IFilePreviewClientContext
    {
        int GetContext();

        string GetPreviewKey();

        object GetPropertyValue(CADObject cadObject, CADObjectPropertyInfo propertyInfo);
    }
}

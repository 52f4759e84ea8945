/*
 * Reads CAD object properties through typed getters chosen by each property's declared data type.
 */
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Model.Technology.References;
using CADObject = SelroLia.Model.Technology.References.CADObject;

namespace SelroLia.Model.Technology.ClientContext
{
    /// <summary>
    /// Preview behaviour for the "SelroLia.DOCs" client: context 0, no preview key, typed property
    /// reads.
    /// </summary>
    public class WinFormsClientStrategy : IFilePreviewClientContext
    {
        public int GetContext()
        {
            return 0;
        }

        public string GetPreviewKey()
        {
            return string.Empty;
        }

        public object GetPropertyValue(CADObject cadObject, CADObjectPropertyInfo propertyInfo)
        {
            // The declared DataType picks the getter, so Integer, Real and Text are each read by
            // their own method and returned as object.
            switch (propertyInfo.DataType)
            {
                case CADObjectPropertiesTypes.Integer:
                    return cadObject.GetIntPropertyValue(propertyInfo);
                case CADObjectPropertiesTypes.Real:
                    return cadObject.GetDoublePropertyValue(propertyInfo);
                case CADObjectPropertiesTypes.Text:
                    return cadObject.GetStringPropertyValue(propertyInfo);
                // Any other data type yields null, whereas the WPF strategy returns a value for
                // every type.
                default:
                    return null;
            }
        }
    }
}

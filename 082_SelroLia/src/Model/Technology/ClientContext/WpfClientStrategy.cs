/*
 * Reads a CAD object property through its property info and, when a measure unit is set, appends
 * the unit to the value after a "$" separator.
 */
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Model.Technology.References;
using CADObject = SelroLia.Model.Technology.References.CADObject;

namespace SelroLia.Model.Technology.ClientContext
{
    /// <summary>
    /// Preview behaviour for the "SelroLia.DOCs.Client" client: context -1 and the "AdvancedControl"
    /// preview key.
    /// </summary>
    public class WpfClientStrategy : IFilePreviewClientContext
    {
        public int GetContext()
        {
            return -1;
        }

        public string GetPreviewKey()
        {
            return "AdvancedControl";
        }

        public object GetPropertyValue(CADObject cadObject, CADObjectPropertyInfo propertyInfo)
        {
            var property = cadObject.GetPropertyInfo(propertyInfo);
            var value = property.Value;
            if(string.IsNullOrEmpty(property.MeasureUnit))
            {
                return property.Value;
            }
            // Example: value 5 with unit "mm" gives the string "5$mm"; without a unit, the raw
            // value is returned unconverted.
            return value + $"${property.MeasureUnit}";
        }
    }
}

/*
 * Rebuilds a property collection from serialized property data, creating a real, integer or text
 * property from each entry's name and value.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.FilePreview.CADService;

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models.Converters
{
    internal static class PropertyConverterExtension
    {
        public static PropertyCollection ConvertToPropertyCollection(this List<PropertyData> propertyDatas)
        {
            var realProperties = propertyDatas.OfType<RealPropertyData>().Select(d => new RealProperty(d.Name, d.Value));
            var intProperties = propertyDatas.OfType<IntPropertyData>().Select(d => new IntProperty(d.Name, d.Value));
            var textProperties = propertyDatas.OfType<TextPropertyData>().Select(d => new TextProperty(d.Name, d.Value));

            var collection = new List<Property>();

            // The output groups real properties first, then integer, then text, so input order is
            // kept only within each kind; unmatched subtypes and nulls are dropped.
            collection.AddRange(realProperties);
            collection.AddRange(intProperties);
            collection.AddRange(textProperties);

            return new PropertyCollection() { Collection = collection };
        }
    }
}

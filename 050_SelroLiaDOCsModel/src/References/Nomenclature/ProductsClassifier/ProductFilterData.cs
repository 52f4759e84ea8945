/*
 * Holds a project ID, a product ID and an optional modification string, all set only through a
 * constructor because the properties have no setters.
 */
#nullable enable

using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsClassifier
{
    internal class ProductFilterData
    {
        public ProductFilterData()
        {
            // Empty string rather than null, so a default instance has a non-null modification
            // string while both IDs stay zero.
            ModificationString = string.Empty;
        }

        public ProductFilterData(int projectID, int productID, string? modificationString)
        {
            ProjectID = projectID;
            ProductID = productID;
            ModificationString = modificationString;
        }

        public int ProjectID { get; }

        public int ProductID { get; }

        public string? ModificationString { get; }
    }
}

/*
 * Holds the category filter settings kept in state: two display flags and a list of chosen
 * categories. They are saved to XML as attributes plus one Category element per category Guid, and
 * restored by resolving each Guid through a categories reference built from the reader's
 * connection. Equals compares the flags and the category sets regardless of order, and GetHashCode
 * mixes the same flags and Guids.
 */
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.References.Nomenclature.Categories;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    /// <summary>
    /// Класс для хранения/сохранения настроек фильтрации в состоянии
    /// </summary>
    public class CategoriesFilterData : IXmlSerializable
    {
        /// <summary>
        /// Отображать все категории.
        /// </summary>
        public bool ShowAllCategories { get; set; } = true;

        /// <summary>
        /// Отображать пустые категории.
        /// </summary>
        public bool ShowEmptyCategories { get; set; } = true;

        /// <summary>
        /// Отображаемые категории.
        /// </summary>
        public List<CategoriesReferenceObject> ProductCategories { get; set; } = new List<CategoriesReferenceObject>();

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public CategoriesFilterData()
        {
        }

        /// <summary>
        /// Конструктор копирования.
        /// </summary>
        public CategoriesFilterData(CategoriesFilterData other)
        {
            // Only the list reference is assigned, so the copy and the source share one list, and
            // a category added through either shows in both.
            ShowAllCategories = other.ShowAllCategories;
            ShowEmptyCategories = other.ShowEmptyCategories;
            ProductCategories = other.ProductCategories;
        }

        #region Operators
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Flags are written with bool.ToString, so the values are "True" or "False", as
            // attributes of the element the caller has already opened.
            writer.WriteAttributeString("ShowAllCategories", ShowAllCategories.ToString());
            writer.WriteAttributeString("ShowEmptyCategories", ShowEmptyCategories.ToString());

            // Only each category's Guid is stored; ReadXml turns it back into an object by lookup.
            foreach (CategoriesReferenceObject category in ProductCategories)
            {
                writer.WriteStartElement("Category");
                writer.WriteAttributeString("Guid", category.Guid.ToString());
                writer.WriteEndElement();
            }
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            CategoriesReference reference = new CategoriesReference(reader.GetConnection());

            ShowAllCategories = reader.GetBoolAttribute("ShowAllCategories", false);
            ShowEmptyCategories = reader.GetBoolAttribute("ShowEmptyCategories", false);

            // Scans each following node and keeps only Category elements; results are appended to
            // whatever the list already holds rather than replacing it.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Category")
                {
                    System.Guid category = reader.GetGuidAttribute("Guid");
                    CategoriesReferenceObject categoryObject = reference.Find(category);

                    // A Guid with no matching category is skipped, so categories that no longer
                    // exist drop out of the filter silently.
                    if (categoryObject != null)
                    {
                        ProductCategories.Add(categoryObject);
                    }
                }
            }
        }

        /// <summary>
        /// Сравнение на равноценность двух наборов локальных фильтров.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CategoriesFilterData other))
                return false;

            if (ShowAllCategories != other.ShowAllCategories)
                return false;

            if (ShowEmptyCategories != other.ShowEmptyCategories)
                return false;

            // Equal counts are checked first, so the intersection test below only has to show that
            // every element of this list appears in the other.
            if (ProductCategories.Count != other.ProductCategories.Count) 
                return false;

            // Intersect yields distinct items, so order does not matter but duplicates do: [A,B]
            // vs [B,A] gives 2 == 2 and true, while [A,A] vs [A,B] gives 1 != 2 and false.
            return ProductCategories.Intersect(other.ProductCategories).Count() == ProductCategories.Count;
        }

        /// <summary>
        /// Получить значение HashCode для текущего объекта
        /// </summary>
        public override int GetHashCode()
        {
            // With both flags set the value goes 397*17<<1 = 13498, then 13498*397<<1 = 10717412,
            // before any category is mixed in.
            int mask = 397;

            if (ShowAllCategories)
                mask = mask * 17 << 1;

            if (ShowEmptyCategories)
                mask = mask * 397 << 1;

            foreach (CategoriesReferenceObject category in ProductCategories)
            {
                // Each category contributes through its Guid hash, the same key that WriteXml
                // persists.
                mask = mask * 397 ^ category.Guid.GetHashCode();
            }

            return mask;
        }
        #endregion
    }
}

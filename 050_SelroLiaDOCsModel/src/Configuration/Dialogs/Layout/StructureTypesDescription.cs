using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание группы элементов управления, содержащий информацию о типах и локализации структуры объекта.
    /// </summary>
    public class StructureTypesDescription : ItemDescription
    {
        internal const string StructureTypesDescriptionString = "StructureTypes";

        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            // This description has no settings of its own. Only the Type attribute
            // "StructureTypes" sets it apart, so its element holds nothing beyond what the base
            // writes.
            return new XElement(ControlString, new XAttribute(TypeString, StructureTypesDescriptionString));
        }
    }
}

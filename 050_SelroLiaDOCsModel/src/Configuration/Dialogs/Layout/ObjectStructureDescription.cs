using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Окно структуры объекта, размещённое на форме. Кроме общих настроек элемента ничего не хранит.
    /// </summary>
    /// <remarks>
    /// Written from LayoutDescriptionParser, which reads a Control of type "ObjectStructure" into it; the
    /// element carries only the settings ItemDescription reads and writes.
    /// </remarks>
    public class ObjectStructureDescription : ItemDescription
    {
        public const string ObjectStructureString = "ObjectStructure";

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ObjectStructureString));
        }
    }
}

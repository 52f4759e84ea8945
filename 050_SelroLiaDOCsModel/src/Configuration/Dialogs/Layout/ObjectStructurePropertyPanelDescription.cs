using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Панель свойств элемента структуры объекта. Кроме общих настроек элемента ничего не хранит.
    /// </summary>
    /// <remarks>
    /// Written from LayoutDescriptionParser, which reads a Control of type "ObjectStructurePropertyPanel" into it; the
    /// element carries only the settings ItemDescription reads and writes.
    /// </remarks>
    public class ObjectStructurePropertyPanelDescription : ItemDescription
    {
        public const string ObjectStructurePropertyPanelString = "ObjectStructurePropertyPanel";

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ObjectStructurePropertyPanelString));
        }
    }
}

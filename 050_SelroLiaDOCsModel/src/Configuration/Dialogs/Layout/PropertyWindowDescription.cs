using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Панель свойств объекта, размещённая на форме. Кроме общих настроек элемента ничего не хранит.
    /// </summary>
    /// <remarks>
    /// Written from LayoutDescriptionParser, which reads a Control of type "PropertyWindow" into it; the
    /// element carries only the settings ItemDescription reads and writes.
    /// </remarks>
    public class PropertyWindowDescription : ItemDescription
    {
        public const string PropertyWindowString = "PropertyWindow";

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, PropertyWindowString));
        }
    }
}

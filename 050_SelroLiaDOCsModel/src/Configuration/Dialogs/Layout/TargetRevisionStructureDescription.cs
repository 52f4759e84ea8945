using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание элемента окна Входящие ревизии.
    /// </summary>
    public class TargetRevisionStructureDescription : ItemDescription
    {
        /// <summary>
        /// Тэг, определяющий окно Входящие ревизии, в xml-описании размещения элементов управления.
        /// </summary>
        public const string TargetRevisionStructureString = "TargetRevisionStructure";
        
        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            // This description has no settings of its own. The Type attribute
            // "TargetRevisionStructure" alone identifies it.
            return new XElement(ControlString, new XAttribute(TypeString, TargetRevisionStructureString));
        }
    }
}

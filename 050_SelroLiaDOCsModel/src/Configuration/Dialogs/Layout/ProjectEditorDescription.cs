using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Редактор проекта, размещённый на форме. Кроме общих настроек элемента ничего не хранит.
    /// </summary>
    /// <remarks>
    /// Written from LayoutDescriptionParser, which reads a Control of type "ProjectEditor" into it; the
    /// element carries only the settings ItemDescription reads and writes.
    /// </remarks>
    public class ProjectEditorDescription : ItemDescription
    {
        public const string ProjectEditorString = "ProjectEditor";

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ProjectEditorString));
        }
    }
}

using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Монитор хода процесса, размещённый на форме. Кроме общих настроек элемента ничего не хранит.
    /// </summary>
    /// <remarks>
    /// Written from LayoutDescriptionParser, which reads a Control of type "ProcessMonitor" into it; the
    /// element carries only the settings ItemDescription reads and writes.
    /// </remarks>
    public class ProcessMonitorDescription : ItemDescription
    {
        public const string ProcessMonitorString = "ProcessMonitor";

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ProcessMonitorString));
        }
    }
}

/*
 * Describes an entrances-layout control in a dialog layout; beyond what ItemDescription stores, it
 * only sets the XML type attribute to "EntrancesLayout".
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class EntrancesLayoutItemDescription : ItemDescription
    {
        public const string EntrancesLayoutString = "EntrancesLayout";

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, EntrancesLayoutString));
        }
    }
}

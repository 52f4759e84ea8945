/*
 * Marks an empty cell in a dialog layout; it serializes only as a control element whose type
 * attribute is "EmptySpace".
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class EmptySpaceDescription : BaseItemDescription
    {
        public const string EmptySpaceString = "EmptySpace";

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, EmptySpaceString));
        }
    }

}

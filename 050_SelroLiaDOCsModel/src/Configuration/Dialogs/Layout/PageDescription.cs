using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Корневая группа описания размещения: элемент Page с шириной и высотой страницы
    /// (Width и Height элемента).
    /// </summary>
    /// <remarks>
    /// Written from LayoutDescriptionParser, which reads the Width and Height attributes of the
    /// root Page element and fills its controls and grid as for any group. As a root group it
    /// writes no item settings of its own.
    /// </remarks>
    public class PageDescription : GroupDescription
    {
        public const string PageString = "Page";

        public const string PageWidthString = "Width";

        public const string PageHeightString = "Height";

        protected override Boolean IsRoot => true;

        protected override Boolean ShowLocationInXml => false;

        protected override XElement GetXmlElementInstance()
        {
            // The page size is the item's Width and Height, written as whole pixels because the
            // parser reads them back as integers.
            return new XElement(PageString,
                new XAttribute(PageWidthString, (int)Width),
                new XAttribute(PageHeightString, (int)Height));
        }
    }
}

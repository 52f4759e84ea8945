/*
 * An item description with no settings beyond the shared item fields, tagged in XML with the kind
 * "HierarchyParameters".
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class HierarchyParametersDescription : ItemDescription
    {
        public const String HierarchyString = "HierarchyParameters";
 
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, HierarchyString));
        }
    }
}

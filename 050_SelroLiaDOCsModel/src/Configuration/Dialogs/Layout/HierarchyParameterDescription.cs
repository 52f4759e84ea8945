/*
 * A parameter description whose XML element carries the kind "HierarchyParameter" and stores
 * IsObjectInstanceLink as an attribute on that element rather than as a child element.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class HierarchyParameterDescription : ParameterDescription
    {
        public const String HierarchyParameterString = "HierarchyParameter";
        public const String IsObjectInstanceLinkString = "IsObjectInstanceLink";

        public Boolean IsObjectInstanceLink { get; set; }

        protected override XElement GetXmlElementInstance()
        {
            // The flag attribute is written even when it is false.
            return new XElement(ControlString, new XAttribute(TypeString, HierarchyParameterString)
                                              , new XAttribute(IsObjectInstanceLinkString, IsObjectInstanceLink));
        }
    }
}

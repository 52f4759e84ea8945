/*
 * Strategy contract for drawing tolerance table columns, given as XML elements, into rich text,
 * and for clearing.
 */
using System.Collections.Generic;
using System.Xml;
using SelroLia.Model.Model2D;

namespace SelroLia.Reporting.CAD.MacroGenerator.ReportModel.ToleranceTableRendering
{
    internal interface IToleranceTableDrawStrategy
    {
        void Draw(IEnumerable<XmlElement> columns, RichText richText);
        void Clear();
    }
}

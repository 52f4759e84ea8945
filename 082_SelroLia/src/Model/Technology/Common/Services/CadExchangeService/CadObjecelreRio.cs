/*
 * Turns a CAD exchange DTO into the matching CADObject by testing its runtime type in order:
 * dimension, roughness, area, then text, with the first match winning. Every kind copies the
 * display name, the object name and the subtype cast to CADObjectTypes. The remaining fields come
 * from the specific DTO. A text DTO may also carry a table as an XML string, which is loaded into
 * a DataTable.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;

namespace SelroLia.Model.Technology.Common.Services.CadExchangeService
{
    static class CadObjecelreRio
    {
        public static CADObject Create(CadObjectDto cadObject)
        {
            if (cadObject is CadDimensionDto dimensionObject)
            {
                return new CADDim
                {
                    ID = (uint)cadObject.ObjectId,
                    DisplayName = cadObject.DisplayName,
                    Name = cadObject.ObjectName,
                    CADType = (CADObjectTypes)cadObject.SubType,

#pragma warning disable 612

                    DevHigh = dimensionObject.DeviationHigh,
                    DevLow = dimensionObject.DeviationLow,
                    Nominal = dimensionObject.Nominal,
                    TextValue = dimensionObject.TextValue,
                    Tolerance = dimensionObject.Tolerance,

#pragma warning restore 612
                };
            }

            if (cadObject is CadRoughnessDto roughnessObject)
            {
                return new CADRoughness
                {
                    BasicLength = roughnessObject.BasicLength,
                    CADType = (CADObjectTypes)cadObject.SubType,
                    Deviation = roughnessObject.Deviation,
                    DisplayName = cadObject.DisplayName,
                    MaximumOrNominal = roughnessObject.MaximumOrNominal,
                    Minimum = roughnessObject.Minimum,
                    Name = cadObject.ObjectName,
                    RoughnessHeightParameterType = roughnessObject.RoughnessHeightParameterType
                };
            }

            if (cadObject is CadAreaDto areaObject)
            {
                return new CADArea
                {
                    CADType = (CADObjectTypes)cadObject.SubType,
                    DisplayName = cadObject.DisplayName,
                    Name = cadObject.ObjectName,
                    Perimeter = areaObject.Perimeter,
                    Area = areaObject.Area
                };
            }
            if (cadObject is CadTextDto textObject)
            {
                var res = new CADText
                {
                    CADType = (CADObjectTypes)cadObject.SubType,
                    DisplayName = cadObject.DisplayName,
                    Name = cadObject.ObjectName,
                    Text = textObject.Text
                };

                // A null or empty table string leaves Table unset.
                if (!String.IsNullOrEmpty(textObject.Table))
                {
                    var dataTable = new DataTable();
                    var stringReader = new StringReader(textObject.Table);
                    // The XML is read with DTD processing prohibited and no resolver, so loading
                    // the table neither expands DTDs nor fetches outside resources.
                    dataTable.ReadXml(XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                    res.Table = dataTable;
                }

                return res;
            }

            // Any other DTO type ends here, and so does a null argument, since null matches none
            // of the patterns.
            throw new NotSupportedException();
        }
    }
}

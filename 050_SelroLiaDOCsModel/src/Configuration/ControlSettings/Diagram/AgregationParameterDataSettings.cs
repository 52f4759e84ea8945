/*
 * Holds one aggregation rule for a diagram: a source and an output series parameter, a summary
 * aggregation function type and an optional formula, each stored as an XML attribute. Because the
 * formula has a null default, the XML serializer leaves the attribute out when no formula is set.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram
{
    public class AgregationParameterDataSettings
    {
        /// <summary>Гуид параметра</summary>
        [XmlAttribute]
        public SeriesParameter SourceParameter { get; set; }

        /// <summary>Гуид параметра</summary>
        [XmlAttribute]
        public SeriesParameter OutputParameter { get; set; }

        /// <summary>Функция суммарной агрегации</summary>
        [XmlAttribute]
        public SummaryAggregationFunctionType SummaryAggregationFunctionType { get; set; }

        /// <summary>Формула агрегации</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string SummaryAggregationFormula { get; set; }

        /// <summary>
        /// Builds a new instance and assigns all four properties from this one, so reassigning a
        /// property on the copy later leaves the original unchanged.
        /// </summary>
        public AgregationParameterDataSettings Clone()
        {
            return new AgregationParameterDataSettings
            {
                SourceParameter = SourceParameter,
                OutputParameter = OutputParameter,
                SummaryAggregationFormula = SummaryAggregationFormula,
                SummaryAggregationFunctionType = SummaryAggregationFunctionType
            };
        }
    }
}

/*
 * Holds the settings of a bill-of-materials report template and turns them into bytes and back
 * through XmlSerializerManager over ServerGateway.Connection. The scalar settings are XML
 * attributes, and the two collections are XML arrays whose elements are named Group and Parameter.
 * The DefaultValue attributes let the serializer omit settings left at their defaults. Serialize
 * maps a null input straight to null, and Deserialize does the same for a null or empty array.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.ObjectModel;

namespace SelroLia.Reporting.Bom
{
    public class BomTemplateProperties
    {
        /// <summary>
        /// The tag strings start as empty, matching their DefaultValue of "", so an untouched
        /// template writes neither attribute; the collections start empty rather than null.
        /// </summary>
        public BomTemplateProperties()
        {
            PositionColumnTag = string.Empty;
            GroupBomTag = string.Empty;
            Groups = new BomGroupCollection();
            GlobalParameters = new ReportGlobalParameterCollection();
        }

        [XmlArray, XmlArrayItem("Group")]
        public BomGroupCollection Groups
        {
            get;
            set;
        }

        [XmlArray, XmlArrayItem("Parameter")]
        public ReportGlobalParameterCollection GlobalParameters
        {
            get;
            set;
        }

        [XmlAttribute, DefaultValue(BomReportType.Single)]
        public BomReportType BomType
        {
            get;
            set;
        }

        [XmlAttribute, DefaultValue("")]
        public string GroupBomTag
        {
            get;
            set;
        }

        [XmlAttribute, DefaultValue(false)]
        public bool FillPositions
        {
            get;
            set;
        }

        [XmlAttribute, DefaultValue("")]
        public string PositionColumnTag
        {
            get;
            set;
        }

        [XmlAttribute, DefaultValue(false)]
        public bool SortByPosition
        {
            get;
            set;
        }
        
        [XmlAttribute, DefaultValue(false)]
        public bool ContinueNumeration
        {
            get;
            set;
        }

        [XmlAttribute, DefaultValue(false)]
        public bool UsePrevGroupMaxPosition
        {
            get;
            set;
        }

        [XmlAttribute, DefaultValue(false)]
        public bool UseSplitCell
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the other settings it has no DefaultValue, so it is written even when it is 0.
        /// </summary>
        [XmlAttribute]
        public int SplitCellPosition
        {
            get;
            set;
        }

        public static byte[] Serialize(BomTemplateProperties properties)
        {
            if (properties == null)
                return null;

            return XmlSerializerManager.BinarySerialize<BomTemplateProperties>(properties, ServerGateway.Connection, true);
        }

        public static BomTemplateProperties Deserialize(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            return XmlSerializerManager.Deserialize<BomTemplateProperties>(data, ServerGateway.Connection, true);
        }
    }
}

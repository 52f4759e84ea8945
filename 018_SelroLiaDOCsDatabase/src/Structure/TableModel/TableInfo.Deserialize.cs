using System;
using System.IO;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    public partial class TableInfo
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(TableInfo));

        /// <summary>
        /// Reads a table description (the XML of a ".tbl" resource) into a TableInfo.
        /// </summary>
        public static TableInfo Deserialize(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                throw new ArgumentNullException(nameof(xml));

            using (var reader = new StringReader(xml))
            {
                return (TableInfo)_serializer.Deserialize(reader);
            }
        }
    }
}

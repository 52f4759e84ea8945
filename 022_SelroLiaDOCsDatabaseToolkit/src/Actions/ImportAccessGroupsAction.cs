/*
 * Imports access groups from "AccessGroups.xml" in a setup configuration folder. The file holds a
 * root element with a sequence of AccessGroup elements. Each element is deserialized, its id is
 * cleared, and it is saved through AccessGateway unless a GUID filter excludes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Setup;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class ImportAccessGroupsAction : SetupAction
	{

        #region Fields
        private string _fileName;
        /// <summary>
        /// Holds the GUIDs to import. It stays null when no GUIDs, or an empty array, are given,
        /// and a null filter means every group in the file is imported.
        /// </summary>
        private List<Guid> _groupGuids;

        #endregion

        #region Constructos
        public ImportAccessGroupsAction(string setupConfigurationPath, params Guid[] groupGuids)
        {
            _fileName = Path.Combine(setupConfigurationPath, "AccessGroups.xml");
            if (groupGuids != null && groupGuids.Length != 0)
            {
                _groupGuids = new List<Guid>(groupGuids);
            }
        }

        #endregion

        #region Methods
        protected override void Run(DatabaseSession session)
        {
            XmlSerializerNamespaces emptyNamepsaces = new XmlSerializerNamespaces();
            emptyNamepsaces.Add(String.Empty, String.Empty);
            // The reader skips whitespace and comments, so the node checks below meet elements
            // directly.
            XmlSerializer serializer = XmlSerializer.FromTypes(new[] { typeof(AccessGroup) })[0];
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.ConformanceLevel = ConformanceLevel.Document;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreComments = true;

            var xml = File.ReadAllText(_fileName);
            var accessGroupGateway = new AccessGateway(Database, DefaultSession);
            using (var stringReader = new StringReader(xml))
            using (XmlReader reader = XmlReader.Create(stringReader, xmlSettings))
            {

                // An optional XML declaration is skipped, then the root element
                // "SelroLiaDOCsAccessGroups" is required.
                reader.Read();
                if (reader.NodeType == XmlNodeType.XmlDeclaration)
                    reader.Read();
                reader.ReadStartElement("SelroLiaDOCsAccessGroups");
                // Deserialize moves the reader past the AccessGroup element it reads, so the loop
                // advances. The loop ends at the first node that is not an AccessGroup element,
                // and ReadEndElement then expects the root's closing tag there.
                while (reader.NodeType == XmlNodeType.Element && reader.Name == "AccessGroup")
                {
                    var dataObject = (AccessGroup)serializer.Deserialize(reader);
                    // The id from the file is set to 0 before saving. The group's GUID is left as
                    // it is and is what the filter matches.
                    dataObject.Key.Id = 0;
                    if (_groupGuids == null || _groupGuids.Contains(dataObject.Key.Guid))
                    {
                        accessGroupGateway.SaveGroup(dataObject);
                    }

                };
                reader.ReadEndElement();
            }
        }
        #endregion

        #region Properties

        public override bool Visible
        {
            get { return false; }
        }
        #endregion

    }
}

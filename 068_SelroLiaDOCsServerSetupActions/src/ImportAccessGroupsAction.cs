/*
 * Reads access groups from AccessGroups.xml in the setup configuration folder and saves them
 * through the access gateway. Each AccessGroup element directly under the root is deserialized in
 * turn and has its id cleared. It is then saved if the Guid filter allows it, with the
 * constructor's override flag passed on to SaveGroup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ImportAccessGroupsAction : SetupAction
	{
		private readonly string _fileName;
		private readonly bool _overrideIfExist;
		private readonly List<Guid> _savedGroupsGuids = new List<Guid>();

		public ImportAccessGroupsAction(string setupConfigurationPath, bool overrideIfExist, params Guid[] savedGroupsGuids)
		{
			_fileName = Path.Combine(setupConfigurationPath, "AccessGroups.xml");
			_savedGroupsGuids.AddRange(savedGroupsGuids);
			_overrideIfExist = overrideIfExist;
		}

		protected override void Run(DatabaseSession session)
		{
			var namespaces = new XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);
			XmlSerializer serializer = XmlSerializer.FromTypes(new[] { typeof(AccessGroup) })[0];

			var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Document, IgnoreWhitespace = true, IgnoreComments = true };
			string text = File.ReadAllText(_fileName);

			var gateway = new AccessGateway(Database, DefaultSession);
			
			using (TextReader textReader = new StringReader(text))
			{
				using (XmlReader xmlReader = XmlReader.Create(textReader, settings))
				{
					// Skips an XML declaration so that ReadStartElement sees the root element
					// next.
					xmlReader.Read();

					if (xmlReader.NodeType == XmlNodeType.XmlDeclaration)
						xmlReader.Read();

					// The root element must be SelroLiaDOCsAccessGroups, or ReadStartElement
					// throws.
					xmlReader.ReadStartElement("SelroLiaDOCsAccessGroups");

					// Deserialize leaves the reader after each element, so the loop stops at the
					// first node that is not an AccessGroup element. ReadEndElement then throws
					// unless that node closes the root.
					while (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AccessGroup")
					{
						var deserialize = (AccessGroup) serializer.Deserialize(xmlReader);
						// The id read from the file is dropped before saving.
						deserialize.Key.Id = 0;
						
						// An empty Guid list saves every group in the file; otherwise only listed
						// Key.Guid values are saved.
						if (_savedGroupsGuids.Count == 0 || _savedGroupsGuids.Contains(deserialize.Key.Guid))
							gateway.SaveGroup(deserialize, _overrideIfExist);
					}

					xmlReader.ReadEndElement();
				}
			}
		}

		public override bool Visible => false;
		public override string ActionComment => Strings.Texts.ImportAccessGroupsAction;
	}
}

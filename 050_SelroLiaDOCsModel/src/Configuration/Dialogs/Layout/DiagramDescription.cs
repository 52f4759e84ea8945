/*
 * Describes a diagram control of a dialog layout and converts it to and from XML: the root is a
 * control element typed "Diagram", with child elements for the Settings text and the
 * SharedUniversalVariablesXml text. Settings holds serialized DiagramSettings text, which
 * GetDiagramSettings deserializes on request through a server connection.
 */
using System.Xml.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class DiagramDescription : ItemDescription
    {
        public const string SettingsString = "Settings";
        public const string DiagramString = "Diagram";
        public const string SharedUniversalVariablesXmlString = "SharedUniversalVariablesXml";

        public DiagramDescription()
        {
        }

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, DiagramString));
        }

        public string Settings { get; set; }
        public string SharedUniversalVariablesXml { get; set; }

        public DiagramSettings GetDiagramSettings(ServerConnection connection)
        {
            // A null or empty Settings yields null; a null Settings saved by FillXmlElement reads
            // back as an empty string, so both cases end here.
            if (string.IsNullOrEmpty(Settings))
                return null;

            return XmlSerializerManager.Deserialize<DiagramSettings>(Settings, connection, true);
        }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // Settings is always written, even when null, as an empty element; the
            // shared-variables text goes through AddStringXmlElement with the null-or-whitespace
            // validator instead.
            element.Add(new XElement(SettingsString, Settings));
            AddStringXmlElement(element, SharedUniversalVariablesXml, SharedUniversalVariablesXmlString, DefaultStringIsNullOrWhiteSpaceValidator);
        }

        internal protected override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (XElement xElement in element.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case SettingsString:
                        {
                            Settings = xElement.Value;
                            break;
                        }

                    case SharedUniversalVariablesXmlString:
                        {
                            SharedUniversalVariablesXml = xElement.Value;
                            break;
                        }
                }
            }
        }
    }
}

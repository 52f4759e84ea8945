/*
 * Describes one installable configuration: its key, caption, include, install and required flags,
 * and the configurations it depends on. It serializes itself through IXmlSerializable using the
 * lowercase names in Consts.XmlSetupConfigurationFields, and reads either a short three-attribute
 * form or a full form. ConfigurationFile builds instances from child elements instead.
 * IncludeDependencies marks a configuration and everything reachable through Dependencies as
 * included.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.ServerSetup.Configuration
{
    [Serializable]
    public class Configuration : IXmlSerializable
    {
        #region Properties

        public string Caption { get; set; }
        public bool Included { get; set; }
        public bool Installed { get; set; }
        public string KeyName { get; set; }
        public bool Required { get; set; }
        /// <summary>
        /// ConfigurationFile adds the same instances held in its Configurations list, and only ones
        /// declared earlier in the file.
        /// </summary>
        public List<Configuration> Dependencies { get; set; } = new List<Configuration>();

        #endregion

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Recursion walks the whole dependency graph. A dependency shared by several
        /// configurations is visited once per path, which only sets the same flag again. Graphs
        /// built by ConfigurationFile point only backwards, so they contain no cycles.
        /// </summary>
        public void IncludeDependencies()
        {
            Included = true;

            Dependencies.ForEach(d => d.IncludeDependencies());
        }

        public void ReadXml(XmlReader reader)
        {
            Caption = reader.GetAttribute(Consts.XmlSetupConfigurationFields.Caption);
            KeyName = reader.GetAttribute(Consts.XmlSetupConfigurationFields.KeyName);

            // Exactly three attributes is read as the short form that uses the same install name
            // WriteXml writes. In that case install sets both flags and Required stays false.
            if (reader.AttributeCount == 3)
            {
                Included = Installed = reader.GetBoolAttribute(Consts.XmlSetupConfigurationFields.Install, false);
            }
            else
            {
                Included = reader.GetBoolAttribute(Consts.XmlSetupConfigurationFields.Included, false);
                Installed = reader.GetBoolAttribute(Consts.XmlSetupConfigurationFields.Installed, false);
                Required = reader.GetBoolAttribute(Consts.XmlSetupConfigurationFields.Required, false);
            }

            // Moves the reader past the current element so the caller continues from the next
            // node.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString(Consts.XmlSetupConfigurationFields.Caption, Caption);
            writer.WriteAttributeString(Consts.XmlSetupConfigurationFields.KeyName, KeyName);
            // Only Included is written, under the install name, so this method does not persist
            // Installed, Required or Dependencies.
            writer.WriteNullableBoolAttribute(Consts.XmlSetupConfigurationFields.Install, Included);
        }

        #endregion
    }
}

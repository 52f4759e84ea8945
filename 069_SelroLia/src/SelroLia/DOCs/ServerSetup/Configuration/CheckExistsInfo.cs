/*
 * Holds one CheckExists entry of a reference, filled by Read from the attributes of its XML
 * element. ConfigurationFile.ReadReferences creates one for each CheckExists child element and
 * appends it to the reference's CheckExists list.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace SelroLia.DOCs.ServerSetup.Configuration
{
    [Serializable]
    [DataContract]
    public class CheckExistsInfo
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public virtual CheckExistsObjectType Type { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public virtual Guid GroupGuid { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public virtual string Version { get; set; }

        /// <summary>
        /// Matches attribute names exactly and ignores unknown ones. A missing attribute leaves its
        /// property at the default, for example Guid.Empty for GroupGuid.
        /// </summary>
        public void Read(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute attribute in attributes)
            {
                switch (attribute.Name)
                {
                    case Consts.CheckExistsInfoXmlNodes.Type:
                        // Enum.Parse here is case-sensitive and throws on a name that
                        // CheckExistsObjectType does not define.
                        Type = (CheckExistsObjectType)Enum.Parse(typeof(CheckExistsObjectType), attribute.InnerText);
                        break;

                    case Consts.CheckExistsInfoXmlNodes.GroupGuid:
                        // new Guid throws FormatException on text that is not a valid GUID.
                        GroupGuid = new Guid(attribute.InnerText);
                        break;

                    case Consts.CheckExistsInfoXmlNodes.Version:
                        Version = attribute.InnerText;
                        break;
                }
            }
        }
    }
}

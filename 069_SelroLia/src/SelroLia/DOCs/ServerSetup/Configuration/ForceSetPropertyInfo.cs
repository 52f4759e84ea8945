/*
 * Describes one property assignment for a reference. Read fills it from the attributes of a Set
 * element, and it is stored in ReferenceConfig.ForceSet. Property and Value stay as raw strings,
 * only Type and Guid are converted, and unknown attributes are ignored.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace SelroLia.DOCs.ServerSetup.Configuration
{
    [Serializable]
    [DataContract]
    public class ForceSetPropertyInfo
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public virtual string Version { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public virtual SetObjectType Type { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public virtual Guid Guid { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public virtual string Property { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 5)]
        public virtual string Value { get; set; }

        /// <summary>
        /// Uses attribute.Value, which for an attribute gives the same text as the InnerText used
        /// by the other readers.
        /// </summary>
        public void Read(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute attribute in attributes)
            {
                switch (attribute.Name)
                {
                    case Consts.ForceSetPropertyInfoXmlNodes.Version:
                        Version = attribute.Value;
                        break;

                    case Consts.ForceSetPropertyInfoXmlNodes.Type:
                        // Case-sensitive parse into SetObjectType. An unknown name throws, and
                        // ConfigurationFile reports it under the References section.
                        Type = (SetObjectType)Enum.Parse(typeof(SetObjectType), attribute.Value);
                        break;

                    case Consts.ForceSetPropertyInfoXmlNodes.Guid:
                        Guid = new Guid(attribute.Value);
                        break;

                    case Consts.ForceSetPropertyInfoXmlNodes.Property:
                        Property = attribute.Value;
                        break;

                    case Consts.ForceSetPropertyInfoXmlNodes.Value:
                        Value = attribute.Value;
                        break;
                }
            }
        }
    }
}

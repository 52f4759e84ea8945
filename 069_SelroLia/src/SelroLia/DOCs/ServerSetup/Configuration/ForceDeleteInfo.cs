/*
 * Describes one object to delete when a reference is applied. Read builds it from the attributes
 * of a Delete element, and it is stored in ReferenceConfig.ForceDelete. Read fills only the
 * properties whose attributes are present, converts GUID attributes with new Guid and the type
 * with Enum.Parse, and ignores attribute names it does not know. Members left at their default
 * values are omitted when serialized.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace SelroLia.DOCs.ServerSetup.Configuration
{
    [Serializable]
    [DataContract]
    public class ForceDeleteInfo
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public virtual string EntryPoint { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public virtual string EventIdentifier { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public virtual Guid GroupGuid { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public virtual Guid Guid { get; set; }

        /// <summary>
        /// Nullable, unlike the other GUIDs, so a missing NewClassGuid stays null instead of
        /// becoming Guid.Empty.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 5)]
        public virtual Guid? NewClassGuid { get; set; }

        /// <summary>
        /// Filled from the Type attribute. Enum.Parse there is case-sensitive and throws on an
        /// unknown name.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 6)]
        public virtual DeleteObjectType ObjectType { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 7)]
        public virtual Guid SettingsGuid { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 8)]
        public virtual string Version { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 9)]
		public virtual Guid ClassObjectGuid { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 10)]
		public virtual Guid ChildClassObjectGuid { get; set; }

		/// <summary>
		/// Each GUID conversion throws FormatException on text that is not a valid GUID.
		/// ConfigurationFile then wraps that error with the References section name and the file
		/// path.
		/// </summary>
		public void Read(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute attribute in attributes)
            {
                switch (attribute.Name)
                {
                    case Consts.ForceDeleteInfoXmlNodes.Version:
                        Version = attribute.InnerText;
                        break;

                    case Consts.ForceDeleteInfoXmlNodes.GroupGuid:
                        GroupGuid = new Guid(attribute.InnerText);
                        break;

                    case Consts.ForceDeleteInfoXmlNodes.Guid:
                    // Guid and HandlerId both fill Guid. If an element has both, the one that
                    // comes later in attribute order wins.
                    case Consts.ForceDeleteInfoXmlNodes.HandlerId:
                        Guid = new Guid(attribute.InnerText);
                        break;

                    case Consts.ForceDeleteInfoXmlNodes.EventIdentifier:
                        EventIdentifier = attribute.InnerText;
                        break;

                    case Consts.ForceDeleteInfoXmlNodes.EntryPoint:
                        EntryPoint = attribute.InnerText;
                        break;

                    case Consts.ForceDeleteInfoXmlNodes.Type:
                        ObjectType = (DeleteObjectType)Enum.Parse(typeof(DeleteObjectType), attribute.InnerText);
                        break;

                    case Consts.ForceDeleteInfoXmlNodes.SettingsGuid:
                        SettingsGuid = new Guid(attribute.InnerText);
                        break;

                    case Consts.ForceDeleteInfoXmlNodes.NewClassGuid:
                        NewClassGuid = new Guid(attribute.InnerText);
                        break;

                    // Поля обновляющие формулы и своду таблицы после точки восстановления 'Формулы и сводные таблицы'

                    case Consts.ForceDeleteInfoXmlNodes.ClassObjectGuid:
						// ClassObjectGuid and ChildClassObjectGuid are not nullable, so Guid.Empty
						// is their only value for "not given".
						ClassObjectGuid = new Guid(attribute.InnerText);
                        break;

                    case Consts.ForceDeleteInfoXmlNodes.ChildClassObjectGuid:
						ChildClassObjectGuid = new Guid(attribute.InnerText);
						break;
				}
            }
        }
    }
}

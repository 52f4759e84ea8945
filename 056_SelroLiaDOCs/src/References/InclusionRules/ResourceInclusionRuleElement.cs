/*
 * Describes the resource an inclusion rule element adds. It covers the resource class from the
 * project resources reference, a count path, and a unit path with a default unit. It also holds an
 * optional concrete resource object and link, plus a collection of associated parameters. The
 * simple values travel as XML attributes. The associated parameters go into a child element that
 * WriteXml always emits, so ReadXml, which steps inside only for a non-empty element, finds them.
 * An attribute that is missing or does not parse leaves its property as it was, except
 * IsConcreteResource.
 */
using System;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.References.InclusionRules
{
    /// <summary>
    /// Элемент, содержащий параметры ресурсов.
    /// </summary>
    public class ResourceInclusionRuleElement : InclusionRuleElement
    {
        /// <summary>
        /// Конструктор объекта.
        /// </summary>
        /// <param name="owner">Коллекция, содержащая текущий объект.</param>
        public ResourceInclusionRuleElement(InclusionRuleElementsCollection owner): 
            base(owner)
        {
            // Created here so ReadXml and WriteXml have a collection to fill or inspect right
            // after construction.
            AssociatedParameters = new AssociatedParametersCollection();
        }

        public AssociatedParametersCollection AssociatedParameters { get; set; }

        /// <summary>
        /// Класс ресурса.
        /// </summary>
        public ClassObject Type { get; set; }

        /// <summary>
        /// Путь количества ресурсов.
        /// </summary>
        public ReferencePath Count { get; set; }

        /// <summary>
        /// Путь единицы измерения количества.
        /// </summary>
        public ReferencePath Unit { get; set; }

        /// <summary>
        /// Единица измерения по умолчанию.
        /// </summary>
        public Unit DefaultUnit { get; set; }

        /// <summary>
        /// Объект справочника 'Ресурсы', через который связаны элемент привязки и добавляемый ресурс.
        /// </summary>
        public Guid ResourceObjectLink { get; set; }

        /// <summary>
        /// Признак того, что элемент является конкретным ресурсом из справочника 'Ресурсы'.
        /// </summary>
        public bool IsConcreteResource { get; set; }

        /// <summary>
        /// Ресурс.
        /// </summary>
        public ProjectResourcesReferenceObject ResourceObject { get; set; }

        protected override void ReadXml(XmlReader reader)
        {
            string attribute = null;
            ReferenceInfo resourcesReference;
            Guid guid;
            attribute = reader.GetAttribute("ResourceType");
            if (!string.IsNullOrEmpty(attribute))
            {
                // Class Guids are looked up in the project resources reference; an empty Guid, bad
                // text or an unavailable reference leaves Type unchanged.
                resourcesReference = Owner.Connection.ReferenceCatalog.Find(ProjectResourcesReference.ReferenceId);
                if (Guid.TryParse(attribute, out guid) && guid != Guid.Empty && resourcesReference != null)
                    Type = resourcesReference.Classes.Find(guid);
            }

            attribute = reader.GetAttribute("ResourceObjectLink");
            Guid linkGuid;
            if (!string.IsNullOrEmpty(attribute) && Guid.TryParse(attribute, out linkGuid))
                ResourceObjectLink = linkGuid;

            attribute = reader.GetAttribute("Count");
            ReferencePath path;
            // Count and Unit paths are both parsed against the element's source group; text that
            // fails to parse keeps the current path.
            if (!string.IsNullOrEmpty(attribute) && ReferencePath.TryParse(attribute, GetSourceGroup(), out path))
                Count = path;

            attribute = reader.GetAttribute("Unit");
            ReferencePath unitPath;
            if (!string.IsNullOrEmpty(attribute) && ReferencePath.TryParse(attribute, GetSourceGroup(), out unitPath))
                Unit = unitPath;

            attribute = reader.GetAttribute("DefaultUnit");
            Guid defaultUnitGuid;
            if (!string.IsNullOrEmpty(attribute) && Guid.TryParse(attribute, out defaultUnitGuid))
            {
                if (Owner.Connection.References.Units != null)
                    DefaultUnit = Owner.Connection.References.Units.Find(defaultUnitGuid);
            }

            attribute = reader.GetAttribute("IsConcreteResource");
            // Always assigned: a missing attribute or any text other than "True" gives false.
            IsConcreteResource = attribute == true.ToString();

            attribute = reader.GetAttribute("ResourceObject");
            if (!string.IsNullOrEmpty(attribute))
            {
                Guid guidObject;
                // A new reference object over the current connection is created on each read, and
                // the resource is found by its Guid.
                ProjectResourcesReference reference = new ProjectResourcesReference(Owner.Connection);
                if (Guid.TryParse(attribute, out guidObject) && reference != null)
                    ResourceObject = reference.Find(guidObject);
            }

            // The outer element has content only when children were written. ReadStartElement
            // moves inside it. AssociatedParameters then reads with the source group's reference
            // info, or null when there is no group.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                var parameterGroup = GetSourceGroup();
                AssociatedParameters.ReadXml(reader, Owner.Connection, parameterGroup?.ReferenceGroup?.ReferenceInfo);
            }
        }

        protected override void WriteXml(XmlWriter writer)
        {
            if (Type != null)
                writer.WriteAttributeString("ResourceType", Type.Guid.ToString());

            if (ResourceObjectLink != Guid.Empty)
                writer.WriteAttributeString("ResourceObjectLink", ResourceObjectLink.ToString());

            if (Count != null)
                writer.WriteAttributeString("Count", Count.Serialize());

            if (Unit != null)
                writer.WriteAttributeString("Unit", Unit.Serialize());

            if (DefaultUnit != null)
                writer.WriteAttributeString("DefaultUnit", DefaultUnit.SystemFields.Guid.ToString());

            // Only true is written, as "True", matching the exact comparison in ReadXml.
            if (IsConcreteResource)
                writer.WriteAttributeString("IsConcreteResource", IsConcreteResource.ToString());

            if(ResourceObject != null)
                writer.WriteAttributeString("ResourceObject", ResourceObject.SystemFields.Guid.ToString());

            // The AssociatedParameters element is written even when the collection is empty, so
            // the outer element always has a child and the reader steps into it.
            writer.WriteStartElement("AssociatedParameters");
            if (AssociatedParameters != null && AssociatedParameters.Any())
            {
                AssociatedParameters.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}

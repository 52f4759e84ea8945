/*
 * Turns the creation of a parent–child link into two data-log records, one keyed on the parent
 * object and one on the child. Each Build overload first assembles one
 * ObjectCreateLinkXMLDescription and then hands that same instance to both records. The two
 * records differ only in the object Guid and the isChildSide flag. The first overload reads names
 * from the live data objects and adds the link's own parameters. The second takes ready
 * descriptions and adds no parameters.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogCreateLink
    {
        #region Методы

        /// <summary>
        /// Returns the parent record first and the child record second; both carry link.Guid as
        /// well as their own object Guid.
        /// </summary>
        public static List<LogRecordCreateLink> Build(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData link)
        {
            ObjectCreateLinkXMLDescription description = BuildObjectCreateLinkDescription(context, parentObject, childObject, link);

            var parentRecord = new LogRecordCreateLink(parentObject.Key.Guid, link.Guid, description, context, isChildSide: false);
            var childRecord = new LogRecordCreateLink(childObject.Key.Guid, link.Guid, description, context, isChildSide: true);

            return new List<LogRecordCreateLink>(2) { parentRecord, childRecord };
        }

        /// <summary>
        /// Produces the same parent-then-child pair as the other overload, but from descriptions,
        /// so no link Guid is passed and the list is typed to the base record class.
        /// </summary>
        public static List<LogRecordBaseData> Build(DataLogContext context, ReferenceObjectDescription parentObject, ReferenceObjectDescription childObject)
        {
            ObjectCreateLinkXMLDescription description = BuildObjectCreateLinkDescription(context, parentObject, childObject);

            var parentRecord = new LogRecordCreateLink(parentObject.ObjectDescription.Guid, description, context, isChildSide: false);
            var childRecord = new LogRecordCreateLink(childObject.ObjectDescription.Guid, description, context, isChildSide: true);

            return new List<LogRecordBaseData>(2) { parentRecord, childRecord };
        }

        private static ObjectCreateLinkXMLDescription BuildObjectCreateLinkDescription(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData link)
        {
            DataLogParameterGroup parameterGroup = context.ParameterGroup;
            LogClassObject classObject = context.ClassObject;
            int defaultParameterId = parameterGroup.DefaultParameterId;

            // The display name is the value of the group's default parameter; each object must
            // hold exactly one parameter with that id, otherwise Single throws
            // InvalidOperationException.
            string parentObjectName = parentObject.Parameters.Single(parameter => parameter.ParameterId == defaultParameterId).Value.ToString();
            string childObjectName = childObject.Parameters.Single(parameter => parameter.ParameterId == defaultParameterId).Value.ToString();

            var creatingLinkXMLDescription = new ObjectCreateLinkXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(parentObjectName, parentObject.Key.Guid),
                ObjectClass = new ObjectClassElement(classObject.Name, classObject.Guid),
                Reference = new ReferenceElement(parameterGroup.Name, parameterGroup.Guid),
                ChildObject = new ReferenceObjectElement(childObjectName, childObject.Key.Guid),
            };

            // Link parameters are appended after the fixed elements are set, so the description
            // holds only those kept by GetLinkParameters.
            List<LogParameterValueXML> linkParuemters = GetLinkParameters(link);
            creatingLinkXMLDescription.Parameters.AddRange(linkParuemters);

            return creatingLinkXMLDescription;
        }

        /// <summary>
        /// Class and reference come from the parent's description alone; the child contributes only
        /// its own object element.
        /// </summary>
        private static ObjectCreateLinkXMLDescription BuildObjectCreateLinkDescription(DataLogContext context, ReferenceObjectDescription parentObject, ReferenceObjectDescription childObject)
        {
            var creatingLinkXMLDescription = new ObjectCreateLinkXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(parentObject.ObjectDescription.Name, parentObject.ObjectDescription.Guid),
                ObjectClass = new ObjectClassElement(parentObject.ClassDescription),
                Reference = new ReferenceElement(parentObject.ReferenceName, parentObject.ReferenceGuid),
                ChildObject = new ReferenceObjectElement(childObject.ObjectDescription),
            };

            return creatingLinkXMLDescription;
        }

        /// <summary>
        /// Keeps parameters with a positive id in their original order; for ids 0, 3 and -1 only
        /// the one with id 3 becomes an XML value.
        /// </summary>
        private static List<LogParameterValueXML> GetLinkParameters(HierarchyLinkData link)
            => link.Parameters
                .Where(p => p.ParameterId > 0)
                .Select(p => new LogParameterValueXML(p))
                .ToList();

        #endregion Методы
    }
}

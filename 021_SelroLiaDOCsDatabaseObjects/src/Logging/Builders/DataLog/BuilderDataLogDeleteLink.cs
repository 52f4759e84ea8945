/*
 * Builds log records for removing a link between a parent and a child object. Each Build overload
 * makes one ObjectDeleteLinkXMLDescription and uses it for two records: one keyed by the parent's
 * Guid and one by the child's. The final boolean given to LogRecordDeleteLink tells the two
 * records apart. The raw-data overload also passes the link's Guid and takes names from the
 * context, while the description overload takes them from the parent description.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogDeleteLink
    {
        /// <summary>
        /// Returns the parent record first and the child record second, and both records are given
        /// the same description object.
        /// </summary>
        public static List<LogRecordDeleteLink> Build(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData link)
        {
            ObjectDeleteLinkXMLDescription xmlDescription = BuildObjectCreateLinkDescription(context, parentObject, childObject, link);

            // The last argument is false for the record keyed by the parent and true for the
            // record keyed by the child.
            LogRecordDeleteLink parentRecord = new LogRecordDeleteLink(parentObject.Key.Guid, link.Guid, xmlDescription, context, false);
            LogRecordDeleteLink childRecord = new LogRecordDeleteLink(childObject.Key.Guid, link.Guid, xmlDescription, context, true);

            return new List<LogRecordDeleteLink>(2) { parentRecord, childRecord };
        }

        /// <summary>
        /// Returns List&lt;LogRecordBaseData&gt; instead of the concrete type. It uses the
        /// LogRecordDeleteLink constructor that takes no link Guid.
        /// </summary>
        public static List<LogRecordBaseData> Build(DataLogContext context, ReferenceObjectDescription parentObject, ReferenceObjectDescription childObject)
        {
            ObjectDeleteLinkXMLDescription xmlDescription = BuildObjectCreateLinkDescription(context, parentObject, childObject);

            LogRecordDeleteLink parentRecord = new LogRecordDeleteLink(parentObject.ObjectDescription.Guid, 
                xmlDescription, context, false);
            LogRecordDeleteLink childRecord = new LogRecordDeleteLink(childObject.ObjectDescription.Guid, 
                xmlDescription, context, true);

            return new List<LogRecordBaseData>(2) { parentRecord, childRecord };
        }

        /// <summary>
        /// Both display values are read with the same DefaultParameterId, so parent and child are
        /// treated as rows of one parameter group. Each must have exactly one such parameter, or
        /// Single throws.
        /// </summary>
        private static ObjectDeleteLinkXMLDescription BuildObjectCreateLinkDescription(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData link)
        {
            DataLogParameterGroup dataParameterGroup = context.ParameterGroup;
            LogClassObject objectClass = context.ClassObject;

            int parameterId = dataParameterGroup.DefaultParameterId;

            string parentDefaultValue = parentObject.Parameters.Single(parameter => parameter.ParameterId == parameterId).Value.ToString();

            string childDefaultValue = childObject.Parameters.Single(parameter => parameter.ParameterId == parameterId).Value.ToString();

            // No State is set for a link deletion. The link itself is identified only by the link
            // Guid that Build passes to the records.
            ObjectDeleteLinkXMLDescription parentDescription = new ObjectDeleteLinkXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(parentDefaultValue, parentObject.Key.Guid),
                ObjectClass = new ObjectClassElement(objectClass.Name, objectClass.Guid),
                Reference = new ReferenceElement(dataParameterGroup.Name, dataParameterGroup.Guid),
                ChildObject = new ReferenceObjectElement(childDefaultValue, childObject.Key.Guid)
            };
            
            return parentDescription;
        }

        /// <summary>
        /// Here the class and reference come from the parent description, not from the context. The
        /// child is written from its own ObjectDescription.
        /// </summary>
        private static ObjectDeleteLinkXMLDescription BuildObjectCreateLinkDescription(DataLogContext context, ReferenceObjectDescription parentObject, ReferenceObjectDescription childObject)
        {
            ObjectDeleteLinkXMLDescription parentDescription = new ObjectDeleteLinkXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(parentObject.ObjectDescription),
                ObjectClass = new ObjectClassElement(parentObject.ClassDescription),
                Reference = new ReferenceElement(parentObject.ReferenceName, parentObject.ReferenceGuid),
                ChildObject = new ReferenceObjectElement(childObject.ObjectDescription)
            };

            return parentDescription;
        }
    }
}

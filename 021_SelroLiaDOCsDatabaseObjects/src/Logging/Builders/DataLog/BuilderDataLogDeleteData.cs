/*
 * Builds the log record for deleting a reference object, from either a raw ReferenceDataObject or
 * a ReferenceObjectDescription. Both paths take the object's display value from its parameter
 * whose id is the parameter group's DefaultParameterId. Both take the class and reference from the
 * DataLogContext rather than from the object. Each wraps its description in a
 * LogRecordDeleteObject keyed by the object's Guid.
 */
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogDeleteData
    {
        /// <summary>
        /// Overload for raw data rows; the record key comes from objectData.Key.Guid.
        /// </summary>
        public static LogRecordDeleteObject Build(DataLogContext context, ReferenceDataObject objectData)
        {
            ObjectDeleteXMLDescription xmlDescription = BuildObjectDeleteDescription(context, objectData);
            LogRecordDeleteObject record = new LogRecordDeleteObject(objectData.Key.Guid, xmlDescription, context);
            return record;
        }

        /// <summary>
        /// Overload for an object description; the record key comes from ObjectDescription.Guid.
        /// </summary>
        public static LogRecordDeleteObject Build(DataLogContext context, ReferenceObjectDescription objectData)
        {
            ObjectDeleteXMLDescription xmlDescription = BuildObjectDeleteDescription(context, objectData);
            LogRecordDeleteObject record = new LogRecordDeleteObject(objectData.ObjectDescription.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectDeleteXMLDescription BuildObjectDeleteDescription(DataLogContext context, ReferenceDataObject objectData)
        {
            // The class and reference names are taken from the context, not from objectData. The
            // context must describe the same group whose DefaultParameterId is looked up below.
            DataLogParameterGroup dataParameterGroup = context.ParameterGroup;
            LogClassObject objectClass = context.ClassObject;

            int parameterId = dataParameterGroup.DefaultParameterId;

            // Single throws if no parameter has the default id, or if more than one does, so
            // objectData must carry exactly one. Its value becomes text via ToString; an int value
            // 42, for example, becomes "42".
            string defaultValue = objectData.Parameters.Single(parameter => parameter.ParameterId == parameterId).Value.ToString();

            ObjectDeleteXMLDescription description = new ObjectDeleteXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(defaultValue, objectData.Key.Guid),
                ObjectClass = new ObjectClassElement(objectClass.Name, objectClass.Guid),
                Reference = new ReferenceElement(dataParameterGroup.Name, dataParameterGroup.Guid),
                State = objectData.State
            };
            
            return description;
        }

        private static ObjectDeleteXMLDescription BuildObjectDeleteDescription(DataLogContext context, ReferenceObjectDescription objectData)
        {
            DataLogParameterGroup dataParameterGroup = context.ParameterGroup;
            LogClassObject objectClass = context.ClassObject;

            int parameterId = dataParameterGroup.DefaultParameterId;

            // Here Value is assigned to a string directly, so no ToString call is made. Single
            // still needs exactly one matching parameter value.
            string defaultValue = objectData.ParameterValues.Single(parameter => parameter.ParameterId == parameterId).Value;

            ObjectDeleteXMLDescription description = new ObjectDeleteXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(defaultValue, objectData.ObjectDescription.Guid),
                ObjectClass = new ObjectClassElement(objectClass.Name, objectClass.Guid),
                Reference = new ReferenceElement(dataParameterGroup.Name, dataParameterGroup.Guid),
                State = objectData.ObjectState
            };
            
            return description;
        }

    }
}

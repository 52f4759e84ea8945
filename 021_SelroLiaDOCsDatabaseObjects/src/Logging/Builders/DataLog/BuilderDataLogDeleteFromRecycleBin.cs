/*
 * Builds the log record for removing an object from the recycle bin. The description takes the
 * object's display value from its parameter with the group's DefaultParameterId, the class and
 * reference from the DataLogContext, and the state from the object. Build wraps it in a
 * LogRecordDeleteFromRecycleBin keyed by the object's Guid.
 */
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogDeleteFromRecycleBin
    {
        public static LogRecordDeleteFromRecycleBin Build(DataLogContext context, ReferenceDataObject objectData)
        {
            ObjectDeleteFromRecycleBinXMLDescription xmlDescription = BuildObjectDeleteDescription(context, objectData);
            LogRecordDeleteFromRecycleBin record = new LogRecordDeleteFromRecycleBin(objectData.Key.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectDeleteFromRecycleBinXMLDescription BuildObjectDeleteDescription(DataLogContext context, ReferenceDataObject objectData)
        {
            DataLogParameterGroup dataParameterGroup = context.ParameterGroup;
            LogClassObject objectClass = context.ClassObject;

            int parameterId = dataParameterGroup.DefaultParameterId;

            // Single throws unless exactly one parameter has the default id. ToString then throws
            // if that parameter's Value is null.
            string defaultValue = objectData.Parameters.Single(parameter => parameter.ParameterId == parameterId).Value.ToString();

            ObjectDeleteFromRecycleBinXMLDescription description = new ObjectDeleteFromRecycleBinXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(defaultValue, objectData.Key.Guid),
                ObjectClass = new ObjectClassElement(objectClass.Name, objectClass.Guid),
                Reference = new ReferenceElement(dataParameterGroup.Name, dataParameterGroup.Guid),
                State = objectData.State
            };
            
            return description;
        }
    }
}

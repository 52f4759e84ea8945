/*
 * Builds the log record for moving an object to the recycle bin. The object's display value is
 * read from its parameter with the group's DefaultParameterId, and the class and reference come
 * from the DataLogContext. Build wraps the description in a LogRecordMoveToRecycleBin keyed by the
 * object's Guid. It differs from the delete-from-recycle-bin builder only in its types and in
 * setting no State.
 */
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogMoveToRecycleBin
    {
        public static LogRecordMoveToRecycleBin Build(DataLogContext context, ReferenceDataObject objectData)
        {
            ObjectMoveToRecycleBinXMLDescription xmlDescription = BuildObjectDeleteDescription(context, objectData);
            LogRecordMoveToRecycleBin record = new LogRecordMoveToRecycleBin(objectData.Key.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectMoveToRecycleBinXMLDescription BuildObjectDeleteDescription(DataLogContext context, ReferenceDataObject objectData)
        {
            DataLogParameterGroup dataParameterGroup = context.ParameterGroup;
            LogClassObject objectClass = context.ClassObject;

            int parameterId = dataParameterGroup.DefaultParameterId;

            // Single throws unless exactly one parameter carries the default id. ToString throws
            // if that parameter's Value is null.
            string defaultValue = objectData.Parameters.Single(parameter => parameter.ParameterId == parameterId).Value.ToString();

            // State is not assigned here, unlike in the delete builders.
            ObjectMoveToRecycleBinXMLDescription description = new ObjectMoveToRecycleBinXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(defaultValue, objectData.Key.Guid),
                ObjectClass = new ObjectClassElement(objectClass.Name, objectClass.Guid),
                Reference = new ReferenceElement(dataParameterGroup.Name, dataParameterGroup.Guid),
            };
            
            return description;
        }
    }
}

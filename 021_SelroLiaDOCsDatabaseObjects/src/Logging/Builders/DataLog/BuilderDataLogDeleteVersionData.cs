/*
 * Builds the log record for deleting one version of a reference object. The description names the
 * object by the value of its parameter with the group's DefaultParameterId, together with its Guid
 * and Version. It takes the class and reference from the DataLogContext and the state from the
 * object. Build wraps it in a LogRecordDeleteVersion keyed by the object's Guid.
 */
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal class BuilderDataLogDeleteVersionData
    {
        public static LogRecordDeleteVersion Build(DataLogContext context, ReferenceObjectDescription objectData)
        {
            ObjectDeleteVersionXMLDescription xmlDescription = BuildObjectDeleteVersionDescription(context, objectData);
            LogRecordDeleteVersion record = new LogRecordDeleteVersion(objectData.ObjectDescription.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectDeleteVersionXMLDescription BuildObjectDeleteVersionDescription(DataLogContext context, ReferenceObjectDescription objectData)
        {
            DataLogParameterGroup dataParameterGroup = context.ParameterGroup;
            LogClassObject objectClass = context.ClassObject;

            int parameterId = dataParameterGroup.DefaultParameterId;

            // Single throws unless exactly one parameter value has the default id. The value is
            // then converted with ToString before use.
            var value = objectData.ParameterValues.Single(parameter => parameter.ParameterId == parameterId).Value;

            string defaultValue = value.ToString();

            // objectData.Version is added to the object element, so the record names the deleted
            // version and not only the object.
            ObjectDeleteVersionXMLDescription description = new ObjectDeleteVersionXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(defaultValue, objectData.ObjectDescription.Guid, objectData.Version),
                ObjectClass = new ObjectClassElement(objectClass.Name, objectClass.Guid),
                Reference = new ReferenceElement(dataParameterGroup.Name, dataParameterGroup.Guid),
                State = objectData.ObjectState
            };
            return description;
        }
    }
}

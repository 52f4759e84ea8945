/*
 * Builds the log record for deleting a reference object. The object is described by the context's
 * class name, the text of its default-id parameter and its Guid, and the record carries the
 * context's session under the same Guid.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    using System.Linq;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Logging;

    internal static class BuilderLogRecordDeleteData
    {
        public static LogRecordDeleteData BuildLogRecordDeleteData(LogContext context, ReferenceDataObject objectData)
        {
            var desc = BuildObjectDeleteDescription(context.ParameterGroup, context.ClassObject, objectData);

            return new LogRecordDeleteData(context.Session, objectData.Key.Guid, desc);
        }

        private static ObjectDeleteDescription BuildObjectDeleteDescription(LogParameterGroup parameterGroup, LogClassObject deletedClass, ReferenceDataObject objectData)
        {
            var id = parameterGroup.DefaultParameterId;
            // Throws unless exactly one parameter matches the group's default parameter id.
            var name = objectData.Parameters.Single(parameter => parameter.ParameterId == id).ToString();

            var desc = new ObjectDeleteDescription
            {
                Type = deletedClass.Name,
                Name = name,
                Guid = objectData.Key.Guid
            };

            return desc;
        }
    }
}

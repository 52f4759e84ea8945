/*
 * Builds the log record for restoring a reference object from the recycle bin. The description's
 * constructor sets the RESTORE_FROM_RECYCLEBIN action, and this code adds the class name, the
 * default-id parameter text and the Guid. The record is keyed by that Guid.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    using System.Linq;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Logging;

    internal static class BuilderLogRecordRestoreFromRecycleBin
    {
        public static LogRecordRestoreFromRecycleBin BuildLogRecordRestoreFromRecycleBin(LogContext context, ReferenceDataObject objectData)
        {
            var desc = BuildObjectRestoreDescription(context.ParameterGroup, context.ClassObject, objectData);

            return new LogRecordRestoreFromRecycleBin(context.Session, objectData.Key.Guid, desc);
        }

        private static ObjectRestoreFromRecycleBinDescription BuildObjectRestoreDescription(LogParameterGroup parameterGroup, LogClassObject deletedClass, ReferenceDataObject objectData)
        {
            var id = parameterGroup.DefaultParameterId;
            // Throws unless exactly one parameter carries the default id.
            var name = objectData.Parameters.Single(parameter => parameter.ParameterId == id).ToString();

            var desc = new ObjectRestoreFromRecycleBinDescription
            {
                Type = deletedClass.Name,
                Name = name,
                Guid = objectData.Key.Guid
            };

            return desc;
        }
    }
}

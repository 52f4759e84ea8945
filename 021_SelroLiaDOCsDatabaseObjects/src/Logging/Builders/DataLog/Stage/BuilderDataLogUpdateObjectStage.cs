/*
 * Builds a data-log record for a change of an object's lifecycle stage in one step: a description
 * built from the stage takes the session user, and takes the object, class and reference straight
 * from the descriptor, and the record is keyed by the object's Guid. The stage type is written
 * with global:: because inside this namespace the bare name Stage resolves to the enclosing
 * namespace.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Stages;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.DataLog.LogRecords.Stage;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Stage;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog.Stage
{
    /// <summary>
    /// Построитель записи лога данных об обновлении стадии у объекта справочника.
    /// </summary>
    internal static class BuilderDataLogUpdateObjectStage
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="stage">Стадия жизненного цикла.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <returns>Запись лога данных.</returns>
        public static LogRecordUpdateObjectStage Build(DataLogContext context, global::SelroLia.DOCs.Data.Stages.Stage stage, ReferenceObjectDescription referenceObject)
        {
            // Nothing is read from the context's reference or class and no default-parameter
            // lookup is made, so no Single call can throw here.
            var logRecordDescription = new UpdateObjectStageXmlDescription(stage)
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
            };

            return new LogRecordUpdateObjectStage(referenceObject.ObjectDescription.Guid, logRecordDescription, context);
        }
    }
}

/*
 * Builds a data-log record for clearing an object's access rights. Build assembles an XML
 * description, then wraps it with the context in a record keyed by the object's Guid. The
 * description names the session user, the object by its default-parameter value, its class,
 * reference and state; unlike the set-access record it lists no access entries.
 */
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog.Access
{
    /// <summary>
    /// Построитель записи лога данных об очистке прав доступа в главном хранилище.
    /// </summary>
    internal static class BuilderDataLogClearObjectAccess
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <returns>Запись лога данных.</returns>
        public static LogRecordClearObjectAccess Build(DataLogContext context, ReferenceObjectDescription referenceObject)
        {
            ClearObjectAccessXmlDescription description = BuildClearAccessDescription(context, referenceObject);

            // The record is keyed by the object's Guid, not by an integer id.
            return new LogRecordClearObjectAccess(referenceObject.ObjectDescription.Guid, description, context);
        }

        /// <summary>
        /// Построить описатель записи.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <returns>Описатель записи.</returns>
        private static ClearObjectAccessXmlDescription BuildClearAccessDescription(DataLogContext context, ReferenceObjectDescription referenceObject)
        {
            // Reference name and Guid and the class are taken from the context rather than the
            // descriptor.
            var parameterGroup = context.ParameterGroup;
            var classObject = context.ClassObject;

            int defaultParameterId = parameterGroup.DefaultParameterId;
            // Single throws when no value, or more than one, has the default parameter id, so the
            // descriptor must carry that parameter exactly once.
            string referenceObjectName = referenceObject.ParameterValues.Single(parameter => parameter.ParameterId == defaultParameterId).Value;
            var description = new ClearObjectAccessXmlDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObjectName, referenceObject.ObjectDescription.Guid),
                ObjectClass = new ObjectClassElement(classObject.Name, classObject.Guid),
                Reference = new ReferenceElement(parameterGroup.Name, parameterGroup.Guid),
                State = referenceObject.ObjectState,
            };

            return description;
        }
    }
}

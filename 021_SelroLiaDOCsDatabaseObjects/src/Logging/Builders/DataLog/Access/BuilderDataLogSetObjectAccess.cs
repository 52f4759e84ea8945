/*
 * Builds a data-log record for setting an object's access rights. Build assembles an XML
 * description from the context, the object descriptor and the given access entries, then wraps it
 * in a record keyed by the object's Guid. The description carries the session user, the object
 * named by its default-parameter value, its class, reference and state, and every access entry
 * passed in.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog.Access
{
    /// <summary>
    /// Построитель записи лога данных об установке прав доступа в главном хранилище.
    /// </summary>
    internal static class BuilderDataLogSetObjectAccess
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="accessObjects">Описатели объектов доступа.</param>
        /// <returns>Запись лога данных.</returns>
        public static LogRecordSetObjectAccess Build(
            DataLogContext context,
            ReferenceObjectDescription referenceObject,
            IReadOnlyCollection<AccessObjectXmlDescription> accessObjects)
        {
            // Access entries are passed through as given; their order in the description follows
            // the collection's enumeration order.
            SetObjectAccessXmlDescription description = BuildSetAccessDescription(context, referenceObject, accessObjects);

            return new LogRecordSetObjectAccess(referenceObject.ObjectDescription.Guid, description, context);
        }

        /// <summary>
        /// Построить описатель записи.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="accessObjects">Описатели объектов доступа.</param>
        /// <returns>Описатель записи.</returns>
        private static SetObjectAccessXmlDescription BuildSetAccessDescription(
            DataLogContext context,
            ReferenceObjectDescription referenceObject,
            IReadOnlyCollection<AccessObjectXmlDescription> accessObjects)
        {
            // Reference and class are taken from the context rather than the descriptor.
            var parameterGroup = context.ParameterGroup;
            var classObject = context.ClassObject;

            int defaultParameterId = parameterGroup.DefaultParameterId;
            // Single throws unless exactly one parameter value has the default parameter id; e.g.
            // a default id of 5 needs exactly one value with ParameterId 5.
            string referenceObjectName = referenceObject.ParameterValues.Single(parameter => parameter.ParameterId == defaultParameterId).Value;
            var description = new SetObjectAccessXmlDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObjectName, referenceObject.ObjectDescription.Guid),
                ObjectClass = new ObjectClassElement(classObject.Name, classObject.Guid),
                Reference = new ReferenceElement(parameterGroup.Name, parameterGroup.Guid),
                State = referenceObject.ObjectState,
            };

            // Entries are appended after the initializer to the list the description already
            // holds; an empty collection leaves that list as constructed.
            description.AccessObjects.AddRange(accessObjects);

            return description;
        }
    }
}

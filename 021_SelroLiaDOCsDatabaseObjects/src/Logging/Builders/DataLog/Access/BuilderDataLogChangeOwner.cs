/*
 * Builds a data-log record for a change of an object's owner. Build first assembles an XML
 * description from the log context and the object descriptor, then wraps it in a record keyed by
 * the object's Guid. The description names the acting session user, the object by its
 * default-parameter value, its class, its reference, its state and the new owner.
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
    /// Построитель записи лога данных о смене владельца в главном хранилище.
    /// </summary>
    internal static class BuilderDataLogChangeOwner
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="owner">Новый владелец.</param>
        /// <returns>Запись лога данных.</returns>
        public static LogRecordChangeOwner Build(DataLogContext context, ReferenceObjectDescription referenceObject, Objects.LogUser owner)
        {
            // The description is built before the record because the record constructor takes it
            // together with the same context.
            ObjectChangeOwnerXmlDescription description = BuildChangeOwnerDescription(context, referenceObject, owner);

            return new LogRecordChangeOwner(referenceObject.ObjectDescription.Guid, description, context);
        }

        /// <summary>
        /// Построить описатель записи.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="owner">Новый владелец.</param>
        /// <returns>Описатель записи.</returns>
        private static ObjectChangeOwnerXmlDescription BuildChangeOwnerDescription(DataLogContext context, ReferenceObjectDescription referenceObject, Objects.LogUser owner)
        {
            // Reference and class come from the log context rather than from the object
            // descriptor.
            var parameterGroup = context.ParameterGroup;
            var classObject = context.ClassObject;

            int defaultParameterId = parameterGroup.DefaultParameterId;
            // The object's name is the value of the reference's default parameter; Single throws
            // if the descriptor holds no value, or more than one value, with that parameter id.
            string referenceObjectName = referenceObject.ParameterValues.Single(parameter => parameter.ParameterId == defaultParameterId).Value;
            // The acting user is taken from the session, while Owner records the new owner passed
            // in.
            var description = new ObjectChangeOwnerXmlDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObjectName, referenceObject.ObjectDescription.Guid),
                ObjectClass = new ObjectClassElement(classObject.Name, classObject.Guid),
                Reference = new ReferenceElement(parameterGroup.Name, parameterGroup.Guid),
                State = referenceObject.ObjectState,
                Owner = new UserElement(owner.UserFullName, owner.UserGuid),
            };

            return description;
        }
    }
}

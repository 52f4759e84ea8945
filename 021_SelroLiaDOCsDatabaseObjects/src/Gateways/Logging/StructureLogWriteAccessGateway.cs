/*
 * Records a structure-log entry when the access list of a parameter group changes. It exits early
 * when structure logging is globally off, or when the group is not found or not flagged for
 * logging. Otherwise it pairs each new access object with its old counterpart by primary key and
 * converts each pair to an XML description. It then loads the group's full child tree and passes
 * both to the reference logger, using a context built from the current session.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    /// <inheritdoc />
    public class StructureLogWriteAccessGateway : Gateway
    {
        #region Конструкторы

        /// <inheritdoc />
        public StructureLogWriteAccessGateway(Gateway gateway) : base(gateway)
        {
        }

        #endregion

        #region Соединения с базой данных

        #region Логирование структуры

        /// <summary>
        /// Установить доступ к группе сопоставления.
        /// </summary>
        /// <param name="referenceId">Код группы сопоставления, для которой нужно установить доступ.</param>
        /// <param name="accessObjects">Список объектов доступа.</param>
        /// <param name="oldAaccessObjects">Старый список объектов доступа.</param>
        internal void LogSetAcessToReference(int referenceId, IReadOnlyList<AccessObject> accessObjects, IReadOnlyList<AccessObject> oldAaccessObjects)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            var gateway = new ParameterGroupsGateway(this);
            var parameterGroup = gateway.GetParameterGroup(referenceId, true);
            // A missing group (null) and a group with LogData false both end here without logging.
            if (parameterGroup?.LogData != true)
                return;

            // FirstOrDefault yields null for an access object with no old entry of the same
            // primary key, such as a newly added one, and that null is passed as its previous
            // state.
            var accessObject = accessObjects.Select(a => AccessObjectXmlDescriptionConverter
                .FromAccessObject(a, oldAaccessObjects.FirstOrDefault(x => x.PrimaryKey == a.PrimaryKey), Database, Session)).ToList();

            var parameterGroupTree = gateway.GetParameterGroupTree(parameterGroup.Key, LoadChildParameterGroupsMode.All, true, true);

            var logSession = new LogSession(Session);
            var logParameterGroup = new StructureLogReference(parameterGroup, parameterGroupTree);
            var logContext = new StructureLogContext(logSession);

            IStructureLoggerReference logger = new StructureLoggerReference();
            logger.LogEventSetAccesToReference(logContext, logParameterGroup, accessObject);
        }

        #endregion

        #endregion
    }
}

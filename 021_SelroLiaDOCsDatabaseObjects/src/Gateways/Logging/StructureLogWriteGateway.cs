using System;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    /// <inheritdoc />
    public class StructureLogWriteGateway : Gateway
    {
        #region Конструкторы

        /// <inheritdoc />
        public StructureLogWriteGateway(Gateway gateway) : base(gateway)
        {
        }

        #endregion

        #region Соединения с базой данных

        #region Логирование структуры: Связи

        /// <summary>
        /// Создать группу сопоставления.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        internal void WriteEventCreateReference(ParameterGroup parameterGroup)
        {
            // Every event here returns early when the structure log is disabled, before any
            // database read for the group tree.
            if (!StructureLogContext.EnableStructureLog)
                return;

            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logger = new StructureLoggerReference();
            logger.LogEventCreateReference(logContext, logParameterGroup);
        }

        /// <summary>
        /// Изменить группу сопоставления.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        /// <param name="previousParameterGroup">Предыдущая группа сопоставления.</param>
        /// <param name="previousParameterGroupTree">Дерево иерархии групп сопоставления до обновления.</param>
        internal void WriteEventUpdateReference(ParameterGroup parameterGroup, ParameterGroup previousParameterGroup,
            ParameterGroupCollection previousParameterGroupTree)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            // The after-state is built from the current tree, read now, while the before-state
            // uses the tree the caller captured before the update; reading both now would make
            // them identical.
            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            // previousParameterGroupTree must be loaded by the caller before saving, otherwise the
            // old hierarchy is lost.
            var logParameterGroupBeforeUpdate = new StructureLogReference(previousParameterGroup, previousParameterGroupTree);

            var logger = new StructureLoggerReference();
            logger.LogEventUpdateReference(logContext, logParameterGroupBeforeUpdate, logParameterGroup);
        }

        /// <summary>
        /// Удалить группу сопоставления.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        internal void WriteEventDeleteReference(ParameterGroup parameterGroup)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            // The tree is read from the database, so this must run before the group is actually
            // removed, or GetParameterGroupTree may return null and the helper throws.
            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logger = new StructureLoggerReference();
            logger.LogEventDeleteReference(logContext, logParameterGroup);
        }

        /// <summary>
        /// Включить группу сопоставления.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        internal void WriteEventEnableReference(ParameterGroup parameterGroup)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logger = new StructureLoggerReference();
            logger.LogEventEnableReference(logContext, logParameterGroup);
        }

        /// <summary>
        /// Отключить группу сопоставления.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        internal void WriteEventDisableReference(ParameterGroup parameterGroup)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            // Unlike the other events, this one builds its objects inline and does not fail on a
            // null tree; the null goes on to StructureLogReference.
            var parameterGroupTree = parameterGroupsGateway.GetParameterGroupTree(parameterGroup.Key, LoadChildParameterGroupsMode.All, true, true);

            var logSession = new LogSession(Session);
            var logParameterGroup = new StructureLogReference(parameterGroup, parameterGroupTree);
            var logContext = new StructureLogContext(logSession);

            var logger = new StructureLoggerReference();
            logger.LogEventDisableReference(logContext, logParameterGroup);
        }

        /// <summary>
        /// Создать группу сопоставления параметров, которая будет содержать группы сопоставления и параметры.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления параметров.</param>
        internal void WriteEventCreateGroupReference(ParameterGroup parameterGroup)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logger = new StructureLoggerReference();
            logger.LogEventCreateParameterGroup(logContext, logParameterGroup);
        }

        /// <summary>
        /// Удалить  группу сопоставления параметров, которая будет содержать группы сопоставления и параметры.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления параметров.</param>
        internal void WriteEventDeleteGroupReference(ParameterGroup parameterGroup)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            // Same ordering rule as group deletion: the tree lookup needs the group to still
            // exist.
            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logger = new StructureLoggerReference();
            logger.LogEventDeleteParameterGroup(logContext, logParameterGroup);
        }

        /// <summary>
        /// Создать связь между группами для автоматического связывания.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        internal void WriteEventCreateLinkReference(ParameterGroup parameterGroup)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logger = new StructureLoggerReference();
            logger.LogEventCreateLinkReference(logContext, logParameterGroup);
        }

        /// <summary>
        /// Удалить связь между группами для автоматического связывания.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        internal void WriteEventDeleteLinkReference(ParameterGroup parameterGroup)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            // The group's tree is still read here, so the call has to precede removal of the group
            // that holds the link.
            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logger = new StructureLoggerReference();
            logger.LogEventDeleteLinkReference(logContext, logParameterGroup);
        }

        #endregion

        #region Логирование структуры: Параметры связей

        /// <summary>
        /// Создать правило связывания параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        /// <param name="parameterInfo">Правило связывания параметров.</param>
        internal void WriteEventCreateReferenceParameter(ParameterGroup parameterGroup, ParameterInfo parameterInfo)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            // The parameter rule is logged together with its owning group and that group's tree,
            // so a parameterGroup is required even though the event concerns the rule.
            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logParameter = new StructureLogParameter(parameterInfo);

            var logger = new StructureLoggerParameter();
            logger.LogEventCreateReferenceParameter(logContext, logParameterGroup, logParameter);
        }

        /// <summary>
        /// Изменить правило связывания параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        /// <param name="prevParameterInfo">Предыдущее правило связывания.</param>
        /// <param name="parameterInfo">Изменённое правило связывания параметров.</param>
        internal void WriteEventUpdateReferenceParameter(ParameterGroup parameterGroup, ParameterInfo prevParameterInfo, ParameterInfo parameterInfo)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            // Before and after states are wrapped separately; passing the same instance twice
            // would log no difference.
            var logParameterBeforeUpdate = new StructureLogParameter(prevParameterInfo);
            var logParameter = new StructureLogParameter(parameterInfo);

            var logger = new StructureLoggerParameter();
            logger.LogEventUpdateReferenceParameter(logContext, logParameterGroup, logParameterBeforeUpdate, logParameter);
        }

        /// <summary>
        /// Удалить правило связывания параметров.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        /// <param name="parameterInfo">Правило связывания параметров.</param>
        internal void WriteEventDeleteReferenceParameter(ParameterGroup parameterGroup, ParameterInfo parameterInfo)
        {
            if (!StructureLogContext.EnableStructureLog)
                return;

            // Only the group tree is reloaded here; the rule itself is taken as passed, so it may
            // already be gone from the database.
            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logParameter = new StructureLogParameter(parameterInfo);

            var logger = new StructureLoggerParameter();
            logger.LogEventDeleteReferenceParameter(logContext, logParameterGroup, logParameter);
        }

        #endregion

        #region Логирование структуры: Соотнесённые типы объектов

        /// <summary>
        /// Создать правило определения типа дочерних объектов.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления, к которой относится правил определения типа дочерних объектов.</param>
        /// <param name="classObject">Правило определения дочерних типов объектов.</param>
        internal void WriteEventCreateReferenceClass(ParameterGroup parameterGroup, ClassObject classObject)
        {
            // The null check runs before the log switch, so a null rule throws even when logging
            // is off.
            if (classObject is null)
                throw new ArgumentNullException(nameof(classObject));
            if (!StructureLogContext.EnableStructureLog)
                return;

            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logParameter = new StructureLogReferenceClass(classObject);

            var logger = new StructureLoggerReferenceClasses();
            logger.LogEventCreateReferenceClass(logContext, logParameterGroup, logParameter);
        }

        /// <summary>
        /// Изменить правило определения типа дочерних объектов.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления, к которой относится правил определения типа дочерних объектов.</param>
        /// <param name="previousClassObject">Предыдущее правило определения дочерних типов объектов.</param>
        /// <param name="classObject">Изменённое правило определения дочерних типов объектов.</param>
        internal void WriteEventUpdateReferenceClass(ParameterGroup parameterGroup, ClassObject previousClassObject, ClassObject classObject)
        {
            // Both checks run before the log switch, so null arguments fail regardless of whether
            // logging is enabled; previousClassObject is not checked and may reach
            // StructureLogReferenceClass as null.
            if (parameterGroup is null)
                throw new ArgumentNullException(nameof(parameterGroup));
            if (classObject is null)
                throw new ArgumentNullException(nameof(classObject));
            if (!StructureLogContext.EnableStructureLog)
                return;

            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logParameterBeforeUpdate = new StructureLogReferenceClass(previousClassObject);
            var logParameter = new StructureLogReferenceClass(classObject);

            var logger = new StructureLoggerReferenceClasses();
            logger.LogEventUpdateReferenceClass(logContext, logParameterGroup, logParameterBeforeUpdate, logParameter);
        }

        /// <summary>
        /// Удалить правило определения типа дочерних объектов.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления, к которой относится правил определения типа дочерних объектов.</param>
        /// <param name="classObject">Правило определения дочерних типов объектов.</param>
        internal void WriteEventDeleteReferenceClass(ParameterGroup parameterGroup, ClassObject classObject)
        {
            // As with update, argument checks come first so a bad call is reported even when
            // nothing would be logged.
            if (parameterGroup is null)
                throw new ArgumentNullException(nameof(parameterGroup));
            if (classObject is null)
                throw new ArgumentNullException(nameof(classObject));
            if (!StructureLogContext.EnableStructureLog)
                return;

            CreateCommonLogObjects(parameterGroup, out var logContext, out var logParameterGroup);

            var logParameter = new StructureLogReferenceClass(classObject);

            var logger = new StructureLoggerReferenceClasses();
            logger.LogEventDeleteReferenceClass(logContext, logParameterGroup, logParameter);
        }

        #endregion

        #endregion

        #region Методы

        /// <summary>
        /// Создать набор объектов для единообразного логирования.
        /// </summary>
        /// <param name="parameterGroup">Группа сопоставления.</param>
        /// <param name="logContext">Объект лога - обертка.</param>
        /// <param name="logParameterGroup">Объект лога - обертка.</param>
        private void CreateCommonLogObjects(ParameterGroup parameterGroup, out StructureLogContext logContext,
            out StructureLogReference logParameterGroup)
        {
            // The nested gateway is built from this one, so the tree is read through the same
            // gateway as the caller.
            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            // A null tree would give a log record with no hierarchy, so it is turned into an
            // exception that carries the group key.
            var parameterGroupTree = parameterGroupsGateway.GetParameterGroupTree(parameterGroup.Key, LoadChildParameterGroupsMode.All, true, true) ??
                                     throw new NullReferenceException($"GetParameterGroupTree is null. Reference key = {parameterGroup.Key}");

            // The shared helper builds the same wrapper pair for every event, so all records
            // describe the group together with its full child tree.
            logParameterGroup = new StructureLogReference(parameterGroup, parameterGroupTree);
            var logSession = new LogSession(Session);
            logContext = new StructureLogContext(logSession);
        }

        #endregion
    }
}

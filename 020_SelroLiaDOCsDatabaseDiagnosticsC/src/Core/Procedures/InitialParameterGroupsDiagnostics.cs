/*
 * Reports initial parameter groups that the context marks as unbound. Run first checks that the
 * ParameterGroups system table exists and stops if it does not. It then loads the group structure
 * and the unbound groups into the context and visits every Item element of the unbound document.
 * Each element clears context.NoErrors and writes an error with the group's GUID, table name and
 * caption.
 */
using System;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// Диагностика корректности группы параметров
    /// </summary>
    internal abstract class InitialParameterGroupsDiagnostics : DatabaseDiagnostics
    {
        protected internal InitialParameterGroupsDiagnostics() : base(DatabaseDiagnosticsTypes.InitialParameterGroupsDiagnostics) { }

        /// <summary>
        /// Создание класса диагностики корректности группы параметров нужной реализации
        /// </summary>
        /// <param name="serverType">Тип сервера БД</param>
        /// <returns>Класс диагностики корректности группы параметров<</returns>
        internal static InitialParameterGroupsDiagnostics Create(DatabaseServerType serverType)
        {
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    return SqlServerInitialParameterGroupsDiagnostics.Create();
                case DatabaseServerType.Oracle:
                    return OracleInitialParameterGroupsDiagnostics.Create();
                case DatabaseServerType.PostgreSql:
                    return PostgreSqlInitialParameterGroupsDiagnostics.Create();
                default:
                    // Only the three listed server types have an implementation.
                    throw new PlatformNotSupportedException($"method: \"{nameof(Create)}\"; variable: \"{nameof(serverType)}\"; value: \"{serverType}\"");
            }
        }

        /// <summary>
        /// Выполнение диагностики корректности группы параметров
        /// </summary>
        internal override void Run(DatabaseDiagnosticsContext context)
        {
            // When ParameterGroups is missing, the method ends here, before any load call or
            // per-group output.
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.ParameterGroups, out var isNoTable);
            if (isNoTable)
                return;

            // Both loads fill context properties, and UnboundInitialParameterGroups is read right
            // after, so the second call has to come before the loop.
            context.LoadInitialParameterGroupsStructure();
            context.LoadUnboundInitialParameterGroups();

            // Only direct Item children of the root are visited; with none, nothing is written and
            // NoErrors keeps its value.
            context.UnboundInitialParameterGroups.Root.Elements("Item").ForEach(x =>
            {
                context.NoErrors = false;

                DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorInitialParameterGroupsDiagnosticsNoGroup);
                // Each Item must carry GUID, table name and caption attributes, because Attribute
                // returns null for a missing one and reading Value then throws; the GUID is
                // uppercased for display.
                DatabaseDiagnosticsInformingHelper.WriteInfo(context, Resources.ErrorUnboundInitialParameterGroupDetails,
                    x.Attribute(ParameterGroups.Guid).Value.ToUpper(), x.Attribute(ParameterGroups.TableName).Value,
                    x.Attribute(ParameterGroups.Caption).Value, Environment.NewLine);
            });
        }
    }
}

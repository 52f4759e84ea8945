/*
 * Reports initial parameters that the context marks as unbound. Run requires both the
 * ParameterGroups and Parameters system tables and stops at the first one that is missing. It then
 * loads the group structure and the unbound parameters into the context. For every Item element it
 * clears context.NoErrors, writes an error, and writes details of the parameter with its group,
 * whose attributes carry a PG_ or NO_PG_ prefix depending on the element's kind. Elements of the
 * NO_PG_ kind also get an extra yellow line that is logged as information.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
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
    /// Диагностика корректности корректности параметров
    /// </summary>
    abstract class InitialParametersDiagnostics : DatabaseDiagnostics
    {
        protected internal InitialParametersDiagnostics() : base(DatabaseDiagnosticsTypes.InitialParametersDiagnostics) { }

        /// <summary>Создание класса диагностики корректности параметров нужной реализации
        /// </summary>
        /// <param name="serverType">Тип сервера БД</param>
        /// <returns>Класс диагностики корректности параметров<</returns>
        internal static InitialParametersDiagnostics Create(DatabaseServerType serverType)
        {
            switch (serverType)
            {
                case DatabaseServerType.SqlServer:
                    return SqlServerInitialParametersDiagnostics.Create();
                case DatabaseServerType.Oracle:
                    return OracleInitialParametersDiagnostics.Create();
                case DatabaseServerType.PostgreSql:
                    return PostgreSqlInitialParametersDiagnostics.Create();
                default:
                    throw new PlatformNotSupportedException($"method: \"{nameof(Create)}\"; variable: \"{nameof(serverType)}\"; value: \"{serverType}\"");
            }
        }

        /// <summary>
        /// Выполнение диагностики корректности параметров
        /// </summary>
        internal override void Run(DatabaseDiagnosticsContext context)
        {
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.ParameterGroups, out var isNoTable);
            if (isNoTable)
                return;

            // This check runs only when ParameterGroups exists, so if both tables are missing only
            // the first check runs.
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.Parameters, out isNoTable);
            if (isNoTable)
                return;

            context.LoadInitialParameterGroupsStructure();
            context.LoadUnboundInitialParameters();

            context.UnboundInitialParameters.Root.Elements("Item").ForEach(x =>
            {
                context.NoErrors = false;

                // A parameter counts as per-group when any attribute's local name starts with PG_;
                // names with the NO_PG_ prefix do not match, because they start with NO_.
                var isPerGroupParameter = x.Attributes().Where(y => y.Name.LocalName.StartsWith(@"PG_")).Any();
                // The prefix selects which set of group attributes is read below; with NO_PG_, for
                // example, the group GUID comes from the attribute named NO_PG_ plus the string
                // form of ParameterGroups.Guid.
                var prefix = isPerGroupParameter ? @"PG_" : @"NO_PG_";
                DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorInitialParametersDiagnosticsNoParameter);
                if (!isPerGroupParameter)
                {
                    // This line goes straight to the informer in yellow and to the logger at
                    // information level, not through WriteInfo.
                    context.Informer.WriteLine(Resources.ErrorInitialParametersDiagnosticsUnboundGroup, Color.Yellow);
                    context.Logger.LogInformation(Resources.ErrorInitialParametersDiagnosticsUnboundGroup);
                }

                // Parameter GUID, group id and length are read without a prefix and the three
                // group values with it; each attribute must exist, or reading Value on the null
                // result throws, and both GUIDs are uppercased.
                DatabaseDiagnosticsInformingHelper.WriteInfo(context, Resources.ErrorUnboundInitialParameterDetails,
                    x.Attribute(Parameters.Guid).Value.ToUpper(), x.Attribute(Parameters.GroupID).Value, x.Attribute(Parameters.Length).Value,
                    x.Attribute($@"{prefix}{ParameterGroups.Guid.EnumToString()}").Value.ToUpper(), x.Attribute($@"{prefix}{ParameterGroups.TableName.EnumToString()}").Value, x.Attribute($@"{prefix}{ParameterGroups.Caption.EnumToString()}").Value, Environment.NewLine);

            });
        }
    }
}

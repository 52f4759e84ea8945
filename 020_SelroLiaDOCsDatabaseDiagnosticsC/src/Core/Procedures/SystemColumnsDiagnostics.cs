/*
 * Checks that every table behind a reference, table or one-to-many table parameter group has all
 * of that group's system columns. Create picks the subclass for the server type, and Run holds the
 * checking logic for each of them. Run stops at once if the ParameterGroups system table is
 * missing. Otherwise it walks each matching group, flags groups whose table does not exist, and
 * reports each system parameter that has no same-named field, ignoring case. Every failure sets
 * context.NoErrors to false, and messages go to both the informer and the logger.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.Database;
using Res = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// A type of diagnostics that a service runs in a specific database server 
    /// to check vital for the whole PDM system database system columns 
    /// in the PDM system database.
    /// </summary>
    internal abstract class SystemColumnsDiagnostics : DatabaseDiagnostics
    {
        #region Constructors

        protected internal SystemColumnsDiagnostics() :
            base(DatabaseDiagnosticsTypes.SystemColumnsDiagnostics)
        {
        }

        #endregion
        #region Methods

        /// <summary>
        /// SqlServer, Oracle and PostgreSql each map to their own subclass; any other value falls
        /// through the switch to the exception below.
        /// </summary>
        internal static SystemColumnsDiagnostics Create(DatabaseServerType serverType)
        {
            switch (serverType)
            {
                case DatabaseServerType.SqlServer: return SqlServerSystemColumnsDiagnostics.Create();
                case DatabaseServerType.Oracle: return OracleSystemColumnsDiagnostics.Create();
                case DatabaseServerType.PostgreSql: return PostgreSqlSystemColumnsDiagnostics.Create();
            }

            throw new PlatformNotSupportedException(string.Format(
                "method: \"{0}\"; variable: \"{1}\"; value: \"{2}\"", nameof(Create), nameof(serverType), serverType));
        }

        internal override void Run(DatabaseDiagnosticsContext context)
        {
            // Every later step reads parameter groups, so when the ParameterGroups table is absent
            // the out flag is set and Run returns without checking anything.
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(
                context, DatabaseObjects.SystemTables.ParameterGroups, out bool serviceDidNotStart);
            if (serviceDidNotStart)
                return;

            IInformer informer = context.Informer;
            var logger = context.Logger;

            var parameterGroups = new List<ParameterGroupType>
            {
                ParameterGroupType.Reference,
                ParameterGroupType.Table,
                ParameterGroupType.TableOneToMany
            };
            var parameterGroupList = DatabaseDiagnosticsHelper
                .GetParameterGroups(context.DatabaseInfo.Database, parameterGroups);

            parameterGroupList.ForEach(parameterGroup =>
            {
                informer.ObjectNameForRunningNote = parameterGroup.TableName;
                string message = string.Format(Resources.InfoTableDiagnosticsBegin, parameterGroup);
                // With OutputOnlyErrors set, the begin message is held back and written only when
                // the first missing column turns up; isStartOutput records whether it has been
                // shown.
                bool isStartOutput = !context.Settings.OutputOnlyErrors;
                if (!context.Settings.OutputOnlyErrors)
                    informer.WriteLine(message, Color.Yellow);
                logger.LogInformation(message);

                if (!DatabaseDiagnosticsContextHelper.IsTableExist(context, parameterGroup.Key.Id))
                {
                    context.NoErrors = false;
                    DatabaseDiagnosticsInformingHelper.InformAboutSkippingBecauseOfNonexistentTable(
                        context, parameterGroup.Key.Id, parameterGroup.TableName);
                    // Returning from the lambda skips only this group, and ForEach goes on with
                    // the next one.
                    return;
                }

                var tableInfo = DatabaseDiagnosticsContextHelper.GetTableInfo(context, parameterGroup.TableName);
                // Left outer join of system parameters against the table's fields on lower-cased
                // names. A parameter with no field yields one row with a null Field, and only
                // those rows pass the Where. For example, a parameter Abc matches a field ABC and
                // is dropped, while a parameter with no field at all is reported once.
                parameterGroup.SystemParameters.GroupJoin(
                    tableInfo.Fields,
                    sp => sp.ToLower(),
                    f => f.Name.ToLower(),
                    (a, rt) => new { Column = a, Fields = rt.DefaultIfEmpty() })
                    .SelectMany(a => a.Fields, (a, r) => new { a.Column, Field = r })
                    .Where(a => a.Field == null).Select(a => a.Column.EnumToString())
                    .ForEach(column =>
                    {
                        context.NoErrors = false;
                        if (!isStartOutput)
                        {
                            informer.WriteLine(message, Color.Yellow);
                            isStartOutput = true;
                        }

                        // message is reused here for the quoted column name; it is reassigned for
                        // the end message below.
                        message = string.Format("\"{0}\"", column);
                        informer.Write(Resources.ErrorSystemColumnsDiagnosticsNoColumn, Color.Red);
                        informer.WriteLine(message);
                        logger.LogError(Resources.ErrorSystemColumnsDiagnosticsNoColumn + message);
                    });

                message = string.Format(Resources.InfoTableDiagnosticsEnd, parameterGroup);
                // The end message is shown whenever the begin message was, so under
                // OutputOnlyErrors it appears only for groups that had errors; the log always gets
                // it.
                if (!context.Settings.OutputOnlyErrors || isStartOutput)
                    informer.WriteLine(message, Color.Green);
                logger.LogInformation(message);
            });
        }

        #endregion
    }
}

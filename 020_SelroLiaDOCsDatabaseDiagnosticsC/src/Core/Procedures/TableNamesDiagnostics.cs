/*
 * Reports parameter groups whose table name is blank. Create picks the subclass for the server
 * type, and Run holds the checking logic for each of them. Run first makes sure the
 * ParameterGroups system table exists. It then makes two passes: one over the items of the initial
 * parameter groups structure, and one over the Info elements of loaded parameter groups that have
 * no item in that structure. Each blank name sets context.NoErrors to false and writes a general
 * error plus a details line that includes a friendly table name from GetFriendlyTableName.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using Res = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// A type of diagnostics that a service runs in a specific database server 
    /// to check table names in the PDM system database.
    /// </summary>
    internal abstract class TableNamesDiagnostics : DatabaseDiagnostics
    {
        #region Constructors

        protected internal TableNamesDiagnostics() :
            base(DatabaseDiagnosticsTypes.TableNamesDiagnostics)
        {
        }

        #endregion

        #region Methods

        internal static TableNamesDiagnostics Create(DatabaseServerType serverType)
        {
            switch (serverType)
            {
                case DatabaseServerType.SqlServer: return SqlServerTableNamesDiagnostics.Create();
                case DatabaseServerType.Oracle: return OracleTableNamesDiagnostics.Create();
                case DatabaseServerType.PostgreSql: return PostgreSqlTableNamesDiagnostics.Create();
            }

            throw new PlatformNotSupportedException(string.Format(
                "method: \"{0}\"; variable: \"{1}\"; value: \"{2}\"", nameof(Create), nameof(serverType), serverType));
        }

        /// <summary>
        /// Looks the group up by GUID in the database and builds its friendly name from its
        /// caption, table name prefix and default table name.
        /// </summary>
        private static string GetFriendlyTableName(DatabaseDiagnosticsContext context, Guid parameterGroupGuid)
        {
            var parameterGroup = DatabaseDiagnosticsHelper.GetParameterGroup(context.DatabaseInfo.Database, parameterGroupGuid, false);
            return StringsDatabaseHelper.GetDatabaseFriendlyName(parameterGroup.Caption, parameterGroup.GetTableNamePrefix(), parameterGroup.DefaultTableName);
        }
        

        internal override void Run(DatabaseDiagnosticsContext context)
        {
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(
                context, DatabaseObjects.SystemTables.ParameterGroups, out bool serviceDidNotStart);
            if (serviceDidNotStart)
                return;
            // Must run before the first pass, which reads InitialParameterGroupsStructure.
            context.LoadInitialParameterGroupsStructure();

            // An item matches when it has an attribute whose local name is PG_ plus the TableName
            // field name and whose value is null, empty or whitespace. An item without that
            // attribute is not matched.
            context.InitialParameterGroupsStructure.Root.Element(SystemTables.ParameterGroups).Elements("Item")
                .Where(x => x.Attributes().Where(y => y.Name.LocalName.Equals(
                    "PG_" + ParameterGroups.TableName.EnumToString()) && string.IsNullOrWhiteSpace(y.Value)).Any()).ForEach(x =>
                {
                    context.NoErrors = false;
                    // Guid.Parse throws FormatException if the attribute text is not a GUID. The
                    // parsed value is printed in upper case, so a GUID stored in lower-case hex
                    // appears with capital letters.
                    Guid parameterGroupId = Guid.Parse(x.Attribute("PG_" + ParameterGroups.Guid.EnumToString()).Value);
                    DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorTableNamesDiagnosticsNoValue);
                    // Environment.NewLine is passed as the last format argument, so the details
                    // resource string can place a line break.
                    DatabaseDiagnosticsInformingHelper.WriteError(
                        context, Resources.ErrorTableNamesDiagnosticsNoValueDetails1,
                        x.Attribute("PG_" + ParameterGroups.DefaultParameterID.EnumToString()).Value,
                        parameterGroupId.ToString().ToUpper(),
                        x.Attribute(ParameterGroups.Caption).Value,
                        x.Attribute(ParameterGroups.TableName).Value,
                        GetFriendlyTableName(context, parameterGroupId),
                        Environment.NewLine);
                });

            // Loaded only now, because the second pass joins ParameterGroups against the initial
            // structure loaded above.
            context.LoadParameterGroups();
            // Left outer join of each group's Info element to initial items on parsed GUIDs; a
            // null InitialParameterGroupsInfo means the group is absent from the initial
            // structure. Groups that do have an item are left to the first pass, which judges them
            // by the item's own value.
            context.ParameterGroups.Values.Select(x => x.Root.Element("Info"))
                .GroupJoin(context.InitialParameterGroupsStructure.Root.Element(SystemTables.ParameterGroups).Elements("Item"),
                    pgs => Guid.Parse(pgs.Attribute(ParameterGroups.Guid).Value),
                    e => Guid.Parse(e.Attribute(ParameterGroups.Guid).Value), (a, rt) => new { ParameterGroupsInfo = a,
                        Entries = rt.DefaultIfEmpty() }).SelectMany(a => a.Entries, (a, r) => 
                        new { a.ParameterGroupsInfo, InitialParameterGroupsInfo = r })
                .Where(a => a.InitialParameterGroupsInfo == null && string.IsNullOrWhiteSpace(a.ParameterGroupsInfo.Attribute(
                    ParameterGroups.TableName).Value))
                .Select(x => x.ParameterGroupsInfo).ForEach(x =>
                {
                    context.NoErrors = false;
                    Guid parameterGroupId = Guid.Parse(x.Attribute(ParameterGroups.Guid).Value);
                    DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorTableNamesDiagnosticsNoValue);
                    // Unlike the first pass, the GUID goes into the details as the attribute's raw
                    // text, not upper-cased.
                    DatabaseDiagnosticsInformingHelper.WriteError(
                        context, Resources.ErrorTableNamesDiagnosticsNoValueDetails2,
                        x.Attribute(ParameterGroups.DefaultParameterID).Value,
                        x.Attribute(ParameterGroups.Guid).Value,
                        x.Attribute(ParameterGroups.Caption).Value,
                        GetFriendlyTableName(context, parameterGroupId),
                        Environment.NewLine);
                });
        }

        #endregion
    }
}

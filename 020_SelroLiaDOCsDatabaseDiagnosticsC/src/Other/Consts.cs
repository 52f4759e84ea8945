/*
 * Holds the shared constants: separator characters, indentation strings, composite format
 * templates for string.Format, SQL identifiers and literals, file masks and extensions, numeric
 * values and XML element names. Every member is a compile-time const, so its value is copied into
 * each place that uses it.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Other
{
    public static class Consts
    {
        public const char CharSpace = ' ';
        public const char CharUnder = '_';
        public const char Tab = '\t';

        public const string AppName = "SelroLia.DOCs.DatabaseDiagnostics";

        public const string BaseGroupIdString = "base_group_id";
        public const string BaseIdString = "base_id";
        public const string ContentDdx = "Content.ddx";

        public const string CteString = "CTE";
        /// <summary>
        /// Wildcard pattern for file searches; it matches names ending in .ddx, ContentDdx among
        /// them.
        /// </summary>
        public const string DdxFileMask = "*.ddx";

        public const string DiagnosticProceduresString = "DiagnosticProcedures";
        public const string DiagnosticsTypeCommentString = "DiagnosticsTypeComment";
        public const string DiagnosticsString = "Diagnostics";
        public const string DirectionString = "Direction";
        public const string Dot = ".";

        /// <summary>
        /// Each of the three arguments appears inside double quotes, so arguments Load, path and x
        /// give: method: "Load"; variable: "path"; value: "x".
        /// </summary>
        public const string ExceptionTemplate = "method: \"{0}\"; variable: \"{1}\"; value: \"{2}\"";
        public const string ExistsString = "exists";

        /// <summary>
        /// Two spaces, half of the four-space IndentValue.
        /// </summary>
        public const string HalfIndentValue = "  ";

        public const string IndentValue = "    ";
        public const string InformationSchemaTablesAlias = "IST";
        public const string IsFolderString = "is_folder";

        public const string LevelString = "level";

        public const string Master0Slave1 = "master_0_slave_1";
        public const string NameString = "Name";
        public const string NonIndexedForeignKeysInfoString = "NonIndexedForeignKeysInfo";

        public const string ObjectIdTemplate = "[ID: {0}]";
        /// <summary>
        /// Doubled braces are escapes in string.Format and come out as literal braces, so arguments
        /// 5 and abc give [5, {abc}].
        /// </summary>
        public const string ObjectKeyTemplate = "[{0}, {{{1}}}]";

        public const string OwnerValue = "owner";

        public const string ParameterGroupsAlias = "PG";
        public const string PlusOneAsString = "+1";
        public const string PrefixParameterGroup = "PG_";
        public const string PrefixParameter = "P_";
        public const string PrefixNoParameterGroup = "NO_PG_";

        public const string SequencesInfoString = "SequencesInfo";
        /// <summary>
        /// Joins two arguments with no separator, so a and b give ab.
        /// </summary>
        public const string StringParameterDouble = "{0}{1}";
        public const string StringParameterDouble2 = "{0} \"{1}\"";
        public const string StringParameterSingle = "{0}";
        public const string StringParameterSingleQuoted = "'{0}'";
        public const string StringParameterSingleQuoted2 = "\"{0}\"";
        public const string StringParameterSingleSquareBrackets = "[{0}]";

        public const string SystemLogString = "systemLog";

        public const string TableNameSnakeString = "table_name";
        public const string TableTypeSnakeString = "table_type";
        /// <summary>
        /// The single quotes are part of the value, so it can be inserted into SQL text as a ready
        /// string literal for comparing against table_type.
        /// </summary>
        public const string TableTypeValue = "'BASE TABLE'";
        public const string TypeString = "type";

        public const string XmlExtension = ".xml";

        /// <summary>
        /// 1433 is the default TCP port of SQL Server.
        /// </summary>
        public const int DocsDatabaseServerPort = 1433;
        public const int MinusOne = -1;
        public const int Thousand = 1000;

        /// <summary>
        /// Element names used when building or reading XML documents.
        /// </summary>
        public const string XDocumentRootTag = "Root";
        public const string XDocumentItemTag = "Item";
        public const string XDocumentInfoTag = "Info";
        public const string XDocumentNoDataNoTableTag = "NoData_NoTable";
        public const string XDocumentClassesTag = "Classes";
    }
}

/*
 * Supplies resource keys and the lookup that turns them into localized text. The constants are
 * compile-time strings, so they can be used as attribute arguments such as
 * LocalizedDescriptionAttribute's, whose constructor passes the key to GetValueFromResources.
 */
using System.Globalization;

namespace SelroLia.DOCs.ServerResources.Attributes
{
    public class AttributeStrings
    {
        /// <summary>
        /// Each constant's value matches its own name and serves directly as the key in the
        /// Strings.Texts resources.
        /// </summary>
        public const string DatabaseDiagnosticsSystemTables = "DatabaseDiagnosticsSystemTables";
        public const string DatabaseDiagnosticsSystemColumns = "DatabaseDiagnosticsSystemColumns";
        public const string DatabaseDiagnosticsInitialParameterGroups = "DatabaseDiagnosticsInitialParameterGroups";
        public const string DatabaseDiagnosticsInitialParameters = "DatabaseDiagnosticsInitialParameters";
        public const string DatabaseDiagnosticsDatabaseObjects = "DatabaseDiagnosticsDatabaseObjects";
        public const string DatabaseDiagnosticsTableNames = "DatabaseDiagnosticsTableNames";
        public const string DatabaseDiagnosticsFieldNames = "DatabaseDiagnosticsFieldNames";
        public const string DatabaseDiagnosticsSimpleHierarchy = "DatabaseDiagnosticsSimpleHierarchy";
        public const string DatabaseDiagnosticsReferencesLinkedObjects = "DatabaseDiagnosticsReferencesLinkedObjects";
        public const string DatabaseDiagnosticsReferenceFiles = "DatabaseDiagnosticsReferenceFiles";
        public const string DatabaseDiagnosticsReferencesTypedObjects = "DatabaseDiagnosticsReferencesTypedObjects";
        public const string DatabaseDiagnosticsComplexHierarchyCycles = "DatabaseDiagnosticsComplexHierarchyCycles";
        public const string DatabaseDiagnosticsLaggedSequences = "DatabaseDiagnosticsLaggedSequences";
        public const string DatabaseDiagnosticsLinkTableRelations = "DatabaseDiagnosticsLinkTableRelations";
        public const string DatabaseDiagnosticsForeignKeysIndexing = "DatabaseDiagnosticsForeignKeysIndexing";
        public static string GetValueFromResources(string resourceName)
        {
            // The culture is read at call time, which for an attribute is when reflection
            // constructs it; ResourceManager.GetString returns null when the key has no entry, and
            // that null is passed on unchanged.
            return Strings.Texts.ResourceManager.GetString(resourceName, CultureInfo.CurrentCulture);
        }
    }
}

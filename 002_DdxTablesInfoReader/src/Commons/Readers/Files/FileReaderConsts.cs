/*
 * Holds the XPath expressions and minimum schema version string for reading the exchange XML
 * files; the last three paths carry composite-format placeholders.
 */
namespace DdxTablesInfoReader.Commons.Readers.Files
{
    public static class FileReaderConsts
    {
        public const string MinSchemaVersion = "13000";

        public const string SchemaVersionNodePath = "//SelroLiaDOCsDataExchangeFile/SchemaVersion";
        
        public const string ReferenceNodesPath = "//SelroLiaDOCsDataExchangeFile/References/Reference";
        
        public const string ParameterGroupsNodesPath = "//Structure/ParameterGroups";
        
        public const string ReferencesObjectNodesPath = "//SelroLiaDOCsDataExchangeFile/ReferenceObjects/Reference";
        
        public const string ReferenceObjectsNodesPath = "//Objects/ReferenceObject";
        
        /// <summary>
        /// A leading double slash searches from the document root, so these paths match anywhere in
        /// the document, even when evaluated against a selected node.
        /// </summary>
        public const string ReferenceGuidNodesPath = "//UniqueIdentifier";

        public const string ReferenceNodePath = "//SelroLiaDOCsDataExchangeFile/ReferenceObjects/Reference[UniqueIdentifier=\"{0}\"]";
        
        public const string ReferenceObjectNodesPath = "//SelroLiaDOCsDataExchangeFile/ReferenceObjects/Reference[UniqueIdentifier=\"{0}\"]/Objects/ReferenceObject";
        
        /// <summary>
        /// Placeholder 0 is the reference's UniqueIdentifier text; placeholder 1 is the Guid
        /// attribute of the object's Key child.
        /// </summary>
        public const string ReferenceObjectNodePath = "//SelroLiaDOCsDataExchangeFile/ReferenceObjects/Reference[UniqueIdentifier=\"{0}\"]/Objects/ReferenceObject[Key/@Guid = \"{1}\"]";
    }
}

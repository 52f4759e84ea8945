namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the CAD file preview (081).
    /// </summary>
    public partial class Messages {
            
        /// <summary>
        ///   Looks up a localized string similar to Document {0} does not contain the coordinate system {1}.
        /// </summary>
        public static string DocumentDoesNotContainsLSKError {
            get {
                return ResourceManager.GetString("DocumentDoesNotContainsLSKError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None of the given product compositions was found in the document.
        /// </summary>
        public static string CompositionProductForExportNotFound {
            get {
                return ResourceManager.GetString("CompositionProductForExportNotFound", resourceCulture);
            }
        }
    }
}

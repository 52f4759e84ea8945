namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the client object model (050): mail, users, reporting, configuration, search and logging.
    /// </summary>
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to contains data.
        /// </summary>
        public static string ContainsDataOperationText {
            get {
                return ResourceManager.GetString("ContainsDataOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to does not contain data.
        /// </summary>
        public static string NotContainsDataOperationText {
            get {
                return ResourceManager.GetString("NotContainsDataOperationText", resourceCulture);
            }
        }
    }
}

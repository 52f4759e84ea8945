namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the client object model (050), its core.
    /// </summary>
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to System access type.
        /// </summary>
        public static string SystemAccessType {
            get {
                return ResourceManager.GetString("SystemAccessType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link access type.
        /// </summary>
        public static string LinkAccessType {
            get {
                return ResourceManager.GetString("LinkAccessType", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the client object model (050).
    /// </summary>
    public partial class Texts {
            
        /// <summary>
        ///   Looks up a localized string similar to End product.
        /// </summary>
        public static string EndProductText {
            get {
                return ResourceManager.GetString("EndProductText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start product.
        /// </summary>
        public static string StartProductText {
            get {
                return ResourceManager.GetString("StartProductText", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the client object model (050).
    /// </summary>
    public partial class Messages {
            
        /// <summary>
        ///   Looks up a localized string similar to No license to edit objects of the reference &#x27;{0}&#x27;.
        /// </summary>
        public static string NoLicenseToEditReferenceObjectsFormat {
            get {
                return ResourceManager.GetString("NoLicenseToEditReferenceObjectsFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No connection to the server is open..
        /// </summary>
        public static string ServerConnectionIsNotEstablishedError {
            get {
                return ResourceManager.GetString("ServerConnectionIsNotEstablishedError", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Callback (the response parameter of a generated RPC operation).
        /// </summary>
        public static string CallbackText {
            get {
                return ResourceManager.GetString("CallbackText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation {0} not found on the service {1}.
        /// </summary>
        public static string ServiceOperationNotFoundFormat {
            get {
                return ResourceManager.GetString("ServiceOperationNotFoundFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation {0} of the service {1} does not match the client's.
        /// </summary>
        public static string ServiceOperationMismatchFormat {
            get {
                return ResourceManager.GetString("ServiceOperationMismatchFormat", resourceCulture);
            }
        }
    
        /// <summary>
        ///   Looks up a localized string similar to Service {0} not found at {1}.
        /// </summary>
        public static string ServiceNotFoundFormat {
            get {
                return ResourceManager.GetString("ServiceNotFoundFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The session has expired.
        /// </summary>
        public static string SessionExpiredException {
            get {
                return ResourceManager.GetString("SessionExpiredException", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Messages {
        
        /// <summary>
        ///   Looks up a localized string similar to Data column not found:.
        /// </summary>
        public static string DatabaseColumnNotFound {
            get {
                return ResourceManager.GetString("DatabaseColumnNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data columns not found:.
        /// </summary>
        public static string DatabaseColumnsNotFound {
            get {
                return ResourceManager.GetString("DatabaseColumnsNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occurred while getting the value of parameter '{0}'.
        /// </summary>
        public static string ParameterValueGettingError {
            get {
                return ResourceManager.GetString("ParameterValueGettingError", resourceCulture);
            }
        }
    }
}

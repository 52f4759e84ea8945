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
        
        /// <summary>
        ///   Looks up a localized string similar to Sketch file '{0}' not found.
        /// </summary>
        public static string DraftNotFound {
            get {
                return ResourceManager.GetString("DraftNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The pages of a sketch can only be read from a file object.
        /// </summary>
        public static string DraftPagesGettingError {
            get {
                return ResourceManager.GetString("DraftPagesGettingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The page count of a sketch can only be read from a file object.
        /// </summary>
        public static string DraftPageCountGettingError {
            get {
                return ResourceManager.GetString("DraftPageCountGettingError", resourceCulture);
            }
        }
    }
}

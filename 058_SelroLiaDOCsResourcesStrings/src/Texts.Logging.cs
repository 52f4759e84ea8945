namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Default (marks the default client configuration in the sessions log).
        /// </summary>
        public static string DefaultText {
            get {
                return ResourceManager.GetString("DefaultText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start date (a link's start date in the data log).
        /// </summary>
        public static string StartDateText {
            get {
                return ResourceManager.GetString("StartDateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End date (a link's end date in the data log).
        /// </summary>
        public static string EndDateText {
            get {
                return ResourceManager.GetString("EndDateText", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Count (the label of a quantity search rule).
        /// </summary>
        public static string CountText {
            get {
                return ResourceManager.GetString("CountText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort ascending (an ordering search rule).
        /// </summary>
        public static string SortAscending {
            get {
                return ResourceManager.GetString("SortAscending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort descending (an ordering search rule).
        /// </summary>
        public static string SortDescending {
            get {
                return ResourceManager.GetString("SortDescending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to by (joins a grouping or ordering search rule to its field).
        /// </summary>
        public static string TillText {
            get {
                return ResourceManager.GetString("TillText", resourceCulture);
            }
        }
    }
}

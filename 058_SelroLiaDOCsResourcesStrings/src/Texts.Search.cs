namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to by (the word joining a search rule to its fields, as in "[Grouping by {fields}]").
        /// </summary>
        public static string TillText {
            get {
                return ResourceManager.GetString("TillText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort ascending (an ascending ordering search rule).
        /// </summary>
        public static string SortAscending {
            get {
                return ResourceManager.GetString("SortAscending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort descending (a descending ordering search rule).
        /// </summary>
        public static string SortDescending {
            get {
                return ResourceManager.GetString("SortDescending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Count (a quantity search rule and the count aggregation).
        /// </summary>
        public static string CountText {
            get {
                return ResourceManager.GetString("CountText", resourceCulture);
            }
        }
    }
}

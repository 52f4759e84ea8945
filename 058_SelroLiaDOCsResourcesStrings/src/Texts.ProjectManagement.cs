namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the project management's resources (056).
    /// </summary>
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Link with resource.
        /// </summary>
        public static string LinkWithResourceText {
            get {
                return ResourceManager.GetString("LinkWithResourceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link with calendar.
        /// </summary>
        public static string LinkWithCalendarText {
            get {
                return ResourceManager.GetString("LinkWithCalendarText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link with calendar changes.
        /// </summary>
        public static string LinkWithCalendarChangesText {
            get {
                return ResourceManager.GetString("LinkWithCalendarChangesText", resourceCulture);
            }
        }
    }
}

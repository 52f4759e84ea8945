namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Toolbar (the caption of a window's main toolbar).
        /// </summary>
        public static string ToolbarText {
            get {
                return ResourceManager.GetString("ToolbarText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Images (the file filter of all image formats when a screenshot is saved).
        /// </summary>
        public static string ImagesFileText {
            get {
                return ResourceManager.GetString("ImagesFileText", resourceCulture);
            }
        }
    }
}

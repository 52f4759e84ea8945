namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Table '{0}' not found (an external database read through the sync data adapters has no such table).
        /// </summary>
        public static string TableNotFoundFormat {
            get {
                return ResourceManager.GetString("TableNotFoundFormat", resourceCulture);
            }
        }
    }
}

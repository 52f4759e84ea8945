namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the CAD file preview (081).
    /// </summary>
    public partial class Texts {
            
        /// <summary>
        ///   Looks up a localized string similar to Change variables.
        /// </summary>
        public static string VariablesChanging {
            get {
                return ResourceManager.GetString("VariablesChanging", resourceCulture);
            }
        }
    }
}

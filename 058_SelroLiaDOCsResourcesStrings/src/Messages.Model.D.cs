namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the client object model's macros (050).
    /// </summary>
    public partial class Messages {
        
        /// <summary>
        ///   Looks up a localized string similar to The macro has no class derived from MacroProvider..
        /// </summary>
        public static string MacroProviderTypeNotFoundError {
            get {
                return ResourceManager.GetString("MacroProviderTypeNotFoundError", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Messages {
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter {0} not found in reference {1}.
        /// </summary>
        public static string ParameterNotFoundInReference {
            get {
                return ResourceManager.GetString("ParameterNotFoundInReference", resourceCulture);
            }
        }
    }
}

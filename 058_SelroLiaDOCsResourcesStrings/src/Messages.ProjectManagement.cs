namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the project-management plug-in (056) read from this class.
    /// </summary>
    public partial class Messages {
        
        /// <summary>
        ///   Looks up a localized string similar to The value of parameter {0} is not set..
        /// </summary>
        public static string ParameterValueNotSet {
            get {
                return ResourceManager.GetString("ParameterValueNotSet", resourceCulture);
            }
        }
    }
}

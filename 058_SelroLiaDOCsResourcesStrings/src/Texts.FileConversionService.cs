namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to FileConversionService (the login the file conversion service uses by default).
        /// </summary>
        public static string FileConversionService {
            get {
                return ResourceManager.GetString("FileConversionService", resourceCulture);
            }
        }
    }
}

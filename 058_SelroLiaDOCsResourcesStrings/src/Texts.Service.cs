namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Service (the column of a server's Windows service in the instance finder's table).
        /// </summary>
        public static string Service {
            get {
                return ResourceManager.GetString("Service", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Messages {

        /// <summary>
        ///   Looks up a localized string similar to The connection to the server has been lost.
        /// </summary>
        public static string ConnectionLost {
            get {
                return ResourceManager.GetString("ConnectionLost", resourceCulture);
            }
        }
    }
}

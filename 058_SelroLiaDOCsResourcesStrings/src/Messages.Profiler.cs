namespace SelroLia.DOCs.Resources.Strings {
    public partial class Messages {

        /// <summary>
        ///   Looks up a localized string similar to Communication error..
        /// </summary>
        public static string CommunicationErrorExceptionMessage {
            get {
                return ResourceManager.GetString("CommunicationErrorExceptionMessage", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Linked object (the linked side of a nomenclature link group's caption).
        /// </summary>
        public static string LinkedObject {
            get {
                return ResourceManager.GetString("LinkedObject", resourceCulture);
            }
        }
    }
}

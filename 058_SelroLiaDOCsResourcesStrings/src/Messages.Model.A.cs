namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the client object model (050), its core.
    /// </summary>
    public partial class Messages {
        
        /// <summary>
        ///   Looks up a localized string similar to The file is locked..
        /// </summary>
        public static string FileLockErrorExceptionMessage {
            get {
                return ResourceManager.GetString("FileLockErrorExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file segment was not found..
        /// </summary>
        public static string FileSegmentNotFoundExceptionMessage {
            get {
                return ResourceManager.GetString("FileSegmentNotFoundExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file segment store cannot be created..
        /// </summary>
        public static string FileSegmentStoreCreationExceptionMessage {
            get {
                return ResourceManager.GetString("FileSegmentStoreCreationExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects are read by an iterator in the order of their identifiers; sorting by parameters is not supported..
        /// </summary>
        public static string IteratorSortFieldsNotSupported {
            get {
                return ResourceManager.GetString("IteratorSortFieldsNotSupported", resourceCulture);
            }
        }
    }
}

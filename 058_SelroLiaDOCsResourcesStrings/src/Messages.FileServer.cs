namespace SelroLia.DOCs.Resources.Strings {
    public partial class Messages {
        
        /// <summary>
        ///   Looks up a localized string similar to Error deleting the file from the file server.
        /// </summary>
        public static string DeletingFileError {
            get {
                return ResourceManager.GetString("DeletingFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disk {0} can not be used for the working directory.
        /// </summary>
        public static string DiskCanNotBeUsedForTheWorkingDirectory {
            get {
                return ResourceManager.GetString("DiskCanNotBeUsedForTheWorkingDirectory", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings the processes plug-in (054) reads here.
    /// </summary>
    public partial class Messages {
        
        /// <summary>
        ///   Looks up a localized string similar to Change sent assignment end date error.
        /// </summary>
        public static string ChangeSentAssignmentEndDateError {
            get {
                return ResourceManager.GetString("ChangeSentAssignmentEndDateError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change sent assignment property error.
        /// </summary>
        public static string ChangeSentAssignmentPropertyError {
            get {
                return ResourceManager.GetString("ChangeSentAssignmentPropertyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change sent task end date error.
        /// </summary>
        public static string ChangeSentTaskEndDateError {
            get {
                return ResourceManager.GetString("ChangeSentTaskEndDateError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Context object not found error.
        /// </summary>
        public static string ContextObjectNotFoundError {
            get {
                return ResourceManager.GetString("ContextObjectNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description is written in log.
        /// </summary>
        public static string DescriptionIsWrittenInLog {
            get {
                return ResourceManager.GetString("DescriptionIsWrittenInLog", resourceCulture);
            }
        }
    }
}

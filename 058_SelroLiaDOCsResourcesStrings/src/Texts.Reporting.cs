namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to The report file path is not set..
        /// </summary>
        public static string NotSetReportFilePathWarning {
            get {
                return ResourceManager.GetString("NotSetReportFilePathWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Report file: {0}.
        /// </summary>
        public static string ReportFileLocationText {
            get {
                return ResourceManager.GetString("ReportFileLocationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Documentation (the name of a bill of materials' documentation section).
        /// </summary>
        public static string Documentation {
            get {
                return ResourceManager.GetString("Documentation", resourceCulture);
            }
        }
    }
}

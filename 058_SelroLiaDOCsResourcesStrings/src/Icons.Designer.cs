namespace SelroLia.DOCs.Resources {
    using System;

    /// <summary>
    ///   A strongly-typed resource class for the product's shared icons.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Icons {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Icons() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SelroLia.DOCs.Resources.Icons", typeof(Icons).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   The icon of the application (window captions).
        /// </summary>
        public static System.Drawing.Icon Application {
            get {
                object obj = ResourceManager.GetObject("Application", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of documents (shown for an icon that can't be read).
        /// </summary>
        public static System.Drawing.Icon Documents {
            get {
                object obj = ResourceManager.GetObject("Documents", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of a closed folder.
        /// </summary>
        public static System.Drawing.Icon Folder {
            get {
                object obj = ResourceManager.GetObject("Folder", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of an opened folder.
        /// </summary>
        public static System.Drawing.Icon FolderOpen {
            get {
                object obj = ResourceManager.GetObject("FolderOpen", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of a reference (shown for objects whose class has no icon of its own).
        /// </summary>
        public static System.Drawing.Icon Reference {
            get {
                object obj = ResourceManager.GetObject("Reference", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of the refresh command.
        /// </summary>
        public static System.Drawing.Icon Refresh {
            get {
                object obj = ResourceManager.GetObject("Refresh", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of a report (the profiler command).
        /// </summary>
        public static System.Drawing.Icon Report {
            get {
                object obj = ResourceManager.GetObject("Report", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of running a subprocess (the setup command).
        /// </summary>
        public static System.Drawing.Icon RunSubprocess {
            get {
                object obj = ResourceManager.GetObject("RunSubprocess", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of the reference groups view (the full backup command).
        /// </summary>
        public static System.Drawing.Icon ViewReferenceGroups {
            get {
                object obj = ResourceManager.GetObject("ViewReferenceGroups", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        /// <summary>
        ///   The icon of an opened workflow (the login and connection settings windows).
        /// </summary>
        public static System.Drawing.Icon WorkflowOpen {
            get {
                object obj = ResourceManager.GetObject("WorkflowOpen", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}

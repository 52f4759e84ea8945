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
        ///   The icon of a reference (shown for objects whose class has no icon of its own).
        /// </summary>
        public static System.Drawing.Icon Reference {
            get {
                object obj = ResourceManager.GetObject("Reference", resourceCulture);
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

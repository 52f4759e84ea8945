namespace SelroLia.DOCs.InstanceFinder.Wpf.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SelroLia.DOCs.InstanceFinder.Wpf.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Клиенты.
        /// </summary>
        internal static string ClientsTabCaption {
            get {
                return ResourceManager.GetString("ClientsTabCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Программа не найдена.
        /// </summary>
        internal static string ProgramNotFound {
            get {
                return ResourceManager.GetString("ProgramNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Серверы.
        /// </summary>
        internal static string ServersTabCaption {
            get {
                return ResourceManager.GetString("ServersTabCaption", resourceCulture);
            }
        }
    }
}

namespace SelroLia.PdmFramework.Login.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("SelroLia.PdmFramework.Login.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to По умолчанию ({0}).
        /// </summary>
        internal static string ByDefaultTemplate {
            get {
                return ResourceManager.GetString("ByDefaultTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ошибка подключения.
        /// </summary>
        internal static string ConnectionErrorCaption {
            get {
                return ResourceManager.GetString("ConnectionErrorCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Не указан адрес прокси-сервера..
        /// </summary>
        internal static string ProxyAddressIsNotSpecifiedMessage {
            get {
                return ResourceManager.GetString("ProxyAddressIsNotSpecifiedMessage", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.FileConversionWorker.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.FileConversionWorker.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Worker process started.
        /// </summary>
        internal static string Worker_StartupMessage {
            get {
                return ResourceManager.GetString("Worker_StartupMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Initialization arguments are empty.
        /// </summary>
        internal static string Worker_EmptyInitArgsError {
            get {
                return ResourceManager.GetString("Worker_EmptyInitArgsError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not read the initialization arguments.
        /// </summary>
        internal static string Worker_InitArgsDeserializeError {
            get {
                return ResourceManager.GetString("Worker_InitArgsDeserializeError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The conversion module path is not set.
        /// </summary>
        internal static string Worker_MissingModulePathError {
            get {
                return ResourceManager.GetString("Worker_MissingModulePathError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Conversion module not found: {0}
        /// </summary>
        internal static string Worker_ModuleNotFoundError {
            get {
                return ResourceManager.GetString("Worker_ModuleNotFoundError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not create the conversion module: {0}
        /// </summary>
        internal static string Worker_CreateModuleError {
            get {
                return ResourceManager.GetString("Worker_CreateModuleError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Worker initialization complete.
        /// </summary>
        internal static string Worker_InitializationComplete {
            get {
                return ResourceManager.GetString("Worker_InitializationComplete", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not read the conversion parameters.
        /// </summary>
        internal static string Worker_DeserializeParamsError {
            get {
                return ResourceManager.GetString("Worker_DeserializeParamsError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The conversion module does not support the {0} format.
        /// </summary>
        internal static string Worker_UnsupportedFormatError {
            get {
                return ResourceManager.GetString("Worker_UnsupportedFormatError", resourceCulture);
            }
        }
    }
}

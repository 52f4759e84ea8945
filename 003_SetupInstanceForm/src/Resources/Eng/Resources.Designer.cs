namespace SetupInstanceForm.Resources.Eng {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого инструмента, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SetupInstanceForm.Resources.Eng.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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
        
        internal static string BadClientNameWarning {
            get {
                return ResourceManager.GetString("BadClientNameWarning", resourceCulture);
            }
        }
        
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        internal static string CancelSetupQuestion {
            get {
                return ResourceManager.GetString("CancelSetupQuestion", resourceCulture);
            }
        }
        
        internal static string Caption {
            get {
                return ResourceManager.GetString("Caption", resourceCulture);
            }
        }
        
        internal static string DefaultInstance {
            get {
                return ResourceManager.GetString("DefaultInstance", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string EmptyClientNameWarning {
            get {
                return ResourceManager.GetString("EmptyClientNameWarning", resourceCulture);
            }
        }
        
        internal static string Error_CloseMsiDatabase {
            get {
                return ResourceManager.GetString("Error_CloseMsiDatabase", resourceCulture);
            }
        }
        
        internal static string Error_CopyFile {
            get {
                return ResourceManager.GetString("Error_CopyFile", resourceCulture);
            }
        }
        
        internal static string Error_CreateTempDir {
            get {
                return ResourceManager.GetString("Error_CreateTempDir", resourceCulture);
            }
        }
        
        internal static string Error_DeleteTempDir {
            get {
                return ResourceManager.GetString("Error_DeleteTempDir", resourceCulture);
            }
        }
        
        internal static string Error_InvalidCharacter {
            get {
                return ResourceManager.GetString("Error_InvalidCharacter", resourceCulture);
            }
        }
        
        internal static string Error_MsiFileNotFound {
            get {
                return ResourceManager.GetString("Error_MsiFileNotFound", resourceCulture);
            }
        }
        
        internal static string Error_OpenMsiForReadOnly {
            get {
                return ResourceManager.GetString("Error_OpenMsiForReadOnly", resourceCulture);
            }
        }
        
        internal static string Error_OpenMsiForReadWrite {
            get {
                return ResourceManager.GetString("Error_OpenMsiForReadWrite", resourceCulture);
            }
        }
        
        internal static string Error_Pattern {
            get {
                return ResourceManager.GetString("Error_Pattern", resourceCulture);
            }
        }
        
        internal static string Error_ReadConfFile {
            get {
                return ResourceManager.GetString("Error_ReadConfFile", resourceCulture);
            }
        }
        
        internal static string Error_ReadPackageCode {
            get {
                return ResourceManager.GetString("Error_ReadPackageCode", resourceCulture);
            }
        }
        
        internal static string Error_ReadUpgradeCode {
            get {
                return ResourceManager.GetString("Error_ReadUpgradeCode", resourceCulture);
            }
        }
        
        internal static string Error_Title {
            get {
                return ResourceManager.GetString("Error_Title", resourceCulture);
            }
        }
        
        internal static string Error_WriteProperty {
            get {
                return ResourceManager.GetString("Error_WriteProperty", resourceCulture);
            }
        }
        
        internal static string Error_WriteSummaryInfo {
            get {
                return ResourceManager.GetString("Error_WriteSummaryInfo", resourceCulture);
            }
        }
        
        internal static string ExistInstanceNameAndVersion {
            get {
                return ResourceManager.GetString("ExistInstanceNameAndVersion", resourceCulture);
            }
        }
        
        internal static string Header {
            get {
                return ResourceManager.GetString("Header", resourceCulture);
            }
        }
        
        internal static string Install {
            get {
                return ResourceManager.GetString("Install", resourceCulture);
            }
        }
        
        internal static string InvalidCharacters {
            get {
                return ResourceManager.GetString("InvalidCharacters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Возвращает локализованный ресурс типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap IsDialogBitmap {
            get {
                object obj = ResourceManager.GetObject("IsDialogBitmap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Возвращает локализованный ресурс типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap IsDialogBitmapBig {
            get {
                object obj = ResourceManager.GetObject("IsDialogBitmapBig", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string LongClientNameWarning {
            get {
                return ResourceManager.GetString("LongClientNameWarning", resourceCulture);
            }
        }
        
        internal static string NoInstalledInstance {
            get {
                return ResourceManager.GetString("NoInstalledInstance", resourceCulture);
            }
        }
        
        internal static string NotDefaultInstance {
            get {
                return ResourceManager.GetString("NotDefaultInstance", resourceCulture);
            }
        }
        
        internal static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        internal static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        internal static string WaitText {
            get {
                return ResourceManager.GetString("WaitText", resourceCulture);
            }
        }
        
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        internal static string WarningText {
            get {
                return ResourceManager.GetString("WarningText", resourceCulture);
            }
        }
    }
}

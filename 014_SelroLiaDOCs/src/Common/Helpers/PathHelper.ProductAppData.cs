using System;
using System.IO;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// Folders of the product's own data, where services keep their settings files off Windows.
    /// </summary>
    public static partial class PathHelper
    {
        public enum AppDataFolderType
        {
            /// <summary>
            /// The current user's local application data folder.
            /// </summary>
            Local,

            /// <summary>
            /// The application data folder common to all users of the machine.
            /// </summary>
            Machine,

            AllUsers = Machine,

            CommonApplicationData = Machine,
        }

        /// <summary>
        /// The product's folder (named after ProductConfiguration.ProductKey) in the given
        /// application data folder, e.g. "C:\ProgramData\&lt;ProductKey&gt;" for Machine. The folder
        /// is not created here.
        /// </summary>
        public static string GetProductAppDataFolder(AppDataFolderType folderType)
        {
            Environment.SpecialFolder specialFolder = folderType == AppDataFolderType.Local
                ? Environment.SpecialFolder.LocalApplicationData
                : Environment.SpecialFolder.CommonApplicationData;

            // The product key is a registry-style "Vendor\Product" name.
            string productFolder = ProductConfiguration.ProductKey.Replace('\\', Path.DirectorySeparatorChar);
            return Path.Combine(Environment.GetFolderPath(specialFolder, Environment.SpecialFolderOption.DoNotVerify), productFolder);
        }
    }
}

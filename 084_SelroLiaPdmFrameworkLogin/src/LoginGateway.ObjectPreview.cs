using System;
using System.IO;

namespace SelroLia.PdmFramework.Login
{
    /// <summary>
    /// What a preview process (the file preview provider, the CAD preview) tells the PdmFramework
    /// library: whether the library is installed, the open DOCs connection it is to use, and
    /// whether it may show windows.
    /// </summary>
    public static partial class LoginGateway
    {
        private const string PdmFrameworkLibrary = "SelroLia.PdmFramework.dll";

        private static object _objectPreviewServerConnection;

        /// <summary>
        /// True when the library shows no windows (its questions and errors go to its caller).
        /// </summary>
        public static bool WindowlessMode { get; private set; }

        /// <summary>
        /// Whether the PdmFramework library is in its folder (<see cref="PdmFrameworkLibraryDirectory"/>,
        /// or this program's folder when none is set).
        /// </summary>
        public static bool ExistsPdmFrameworkLibrary()
        {
            var directory = string.IsNullOrEmpty(PdmFrameworkLibraryDirectory) ? AppDomain.CurrentDomain.BaseDirectory : PdmFrameworkLibraryDirectory;
            return File.Exists(Path.Combine(directory, PdmFrameworkLibrary));
        }

        /// <summary>
        /// Keeps the open DOCs connection (the object model's <c>ServerConnection</c>) of the host
        /// process for the library.
        /// </summary>
        public static void SetObjectPreviewConnection(IDisposable connection)
        {
            _objectPreviewServerConnection = connection;
        }

        public static void EnableWindowlessMode(bool enable)
        {
            WindowlessMode = enable;
        }
    }
}

namespace SelroLia.PdmFramework.Login
{
    /// <summary>
    /// Settings through which a host process hands the PdmFramework library its location and the
    /// DOCs connection to use, so the library needs no login dialog.
    /// </summary>
    public static partial class LoginGateway
    {
        private static string _objectPreviewConnection;

        /// <summary>
        /// Folder of the installed PdmFramework library (the DOCs client's program folder).
        /// </summary>
        public static string PdmFrameworkLibraryDirectory { get; set; }

        /// <summary>
        /// Keeps the serialized DOCs connection parameters that the library opens its connection
        /// with; the last call wins.
        /// </summary>
        public static void SetObjectPreviewConnection(string connection)
        {
            _objectPreviewConnection = connection;
        }
    }
}

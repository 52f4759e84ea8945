// Stand-in for SelroLiaAPI (the CAD program's API): the application session.
using System;
using SelroLia.Model;

namespace SelroLia
{
    /// <summary>
    /// The CAD session. The stand-in has no CAD kernel and no licence: every session request is
    /// refused, so nothing that needs a session (opening or creating documents) can run.
    /// </summary>
    public static partial class Application
    {
        private static bool _sessionStarted;
        private static ApplicationSessionSetup.License? _refusedLicense;

        public static ApplicationSettings Settings { get; } = new ApplicationSettings();

        /// <summary>
        /// How the documents' file links are refreshed when a document opens.
        /// </summary>
        public static FileLinksRefreshMode FileLinksAutoRefresh { get; set; }

        public enum FileLinksRefreshMode
        {
            Auto,
            Manual,
            IterationNumber
        }

        public enum Language
        {
            Russian,
            English
        }

        /// <summary>
        /// Asks for a session with the licence named in the setup. No licence is present here, so
        /// the answer is always false.
        /// </summary>
        public static bool InitSession(ApplicationSessionSetup setup)
        {
            if (setup == null)
                throw new ArgumentNullException(nameof(setup));

            _refusedLicense = setup.ProtectionLicense;
            _sessionStarted = false;
            return _sessionStarted;
        }

        public static void ExitSession()
        {
            _sessionStarted = false;
        }

        /// <summary>
        /// The older setting names (up to 15.0).
        /// </summary>
        public static ApplicationOptions Options { get; } = new ApplicationOptions();

        public static Document OpenDocument(string fileName)
        {
            CheckSession();
            return null;
        }

        public static Document OpenDocument(string fileName, bool visible)
        {
            CheckSession();
            return null;
        }

        public static Document OpenDocument(FileLink fileLink, bool visible, bool readOnly)
        {
            CheckSession();
            return null;
        }

        public static Document OpenDocument(FileLink fileLink, bool visible)
        {
            CheckSession();
            return null;
        }

        public static Document OpenDocument(string fileName, OpenDocumentOptions options)
        {
            CheckSession();
            return null;
        }

        public static Document OpenDocumentFromDOCs(Guid virtualAssembly, OpenDocumentOptions options)
        {
            CheckSession();
            return null;
        }

        public static Document NewDocument(bool visible)
        {
            CheckSession();
            return null;
        }

        /// <summary>
        /// Adds an assembly the CAD's macros may reference.
        /// </summary>
        public static void AddMacrosIndirectAssembly(string path)
        {
            CheckSession();
        }

        public static Document OpenDocument(string fileName, bool visible, bool readOnly)
        {
            CheckSession();
            return null;
        }

        public static Document NewDocument(bool use3D, bool visible)
        {
            CheckSession();
            return null;
        }

        public static Document NewDocument(string prototypeFile, bool visible)
        {
            CheckSession();
            return null;
        }

        public static Document NewDocument(string prototypeFile)
        {
            CheckSession();
            return null;
        }

        private static void CheckSession()
        {
            if (!_sessionStarted)
                throw new InvalidOperationException(_refusedLicense.HasValue
                    ? $"The CAD session is not initialized: the protection licence {(_refusedLicense == ApplicationSessionSetup.License.System ? "System (Default)" : "IntegratedWithDOCs (DOCs)")} is not granted"
                    : "The CAD session is not initialized");
        }
    }

    public class ApplicationSessionSetup
    {
        public enum License
        {
            System,
            IntegratedWithDOCs,
            // the names of this licence pair in other API versions
            Default = System,
            DOCs = IntegratedWithDOCs
        }

        /// <summary>
        /// The DOCs API the oldest CAD versions are told to use.
        /// </summary>
        public enum DOCsVersion
        {
            SelroLia90
        }

        public bool Enable3D { get; set; }
        public bool ReadOnly { get; set; }
        public bool PromptToSaveModifiedDocuments { get; set; }
        public bool EnableMacros { get; set; }
        public bool EnableDOCs { get; set; }
        public string DOCsRegistryKeyName { get; set; }
        public License ProtectionLicense { get; set; }
        public string DOCsProductName { get; set; }
        public Application.Language DOCsLanguage { get; set; }
        public DOCsVersion DOCsAPIVersion { get; set; }
    }

    public partial class ApplicationSettings
    {
        public DOCsSettings DOCs { get; } = new DOCsSettings();

        public SelroLiaCad.ApiIntegration.Settings.ControlSettings Control { get; } = new SelroLiaCad.ApiIntegration.Settings.ControlSettings();
    }

    public class DOCsSettings
    {
        public string RelationsProfile { get; set; }

        public bool AutoUpdateNomenclature { get; set; }
    }

    public class ApplicationOptions
    {
        public string DOCsIntegrationRule { get; set; }

        public bool AutoUpdateNomenclature { get; set; }
    }
}

namespace SelroLiaCad.ApiIntegration.Settings
{
    public class ControlSettings
    {
        /// <summary>
        /// Seconds before the CAD shows its cancellation window.
        /// </summary>
        public int CancellationWindowDelay { get; set; }
    }
}

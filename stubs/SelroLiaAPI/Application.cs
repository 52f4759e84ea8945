// Stand-in for SelroLiaAPI (the CAD program's API): the application session.
using System;
using SelroLia.Model;

namespace SelroLia
{
    /// <summary>
    /// The CAD session. The stand-in has no CAD kernel and no licence: every session request is
    /// refused, so nothing that needs a session (opening or creating documents) can run.
    /// </summary>
    public static class Application
    {
        private static bool _sessionStarted;

        public static ApplicationSettings Settings { get; } = new ApplicationSettings();

        /// <summary>
        /// How the documents' file links are refreshed when a document opens.
        /// </summary>
        public static FileLinksRefreshMode FileLinksAutoRefresh { get; set; }

        /// <summary>
        /// Asks for a session with the licence named in the setup. No licence is present here, so
        /// the answer is always false.
        /// </summary>
        public static bool InitSession(ApplicationSessionSetup setup)
        {
            if (setup == null)
                throw new ArgumentNullException(nameof(setup));

            _sessionStarted = false;
            return _sessionStarted;
        }

        public static void ExitSession()
        {
            _sessionStarted = false;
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
                throw new InvalidOperationException("The CAD session is not initialized");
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
        public Language DOCsLanguage { get; set; }
        public DOCsVersion DOCsAPIVersion { get; set; }
    }

    public enum Language
    {
        Russian,
        English
    }

    public enum FileLinksRefreshMode
    {
        Auto,
        Manual
    }

    public class ApplicationSettings
    {
        public DOCsSettings DOCs { get; } = new DOCsSettings();
    }

    public class DOCsSettings
    {
        public string RelationsProfile { get; set; }
    }
}

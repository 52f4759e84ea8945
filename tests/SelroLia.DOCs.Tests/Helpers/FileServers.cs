using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using SelroLia.DOCs.Common.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Helpers
{
    /// <summary>
    /// The file server (040), the caching file server (012) and the Elasticsearch stand-in as a
    /// user runs them, configured by the setup console from the README's file servers sample, with
    /// folders in a temporary folder and ports of the test's own.
    /// </summary>
    internal sealed class FileServers : IDisposable
    {
        private static string BinDir => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        private static string RepositoryRoot => Path.GetFullPath(Path.Combine(BinDir, "..", "..", "..", ".."));

        public static string FileServerProgram => Path.Combine(BinDir, "SelroLia.DOCs.FileServer.exe");

        public static string CachingFileServerProgram => Path.Combine(BinDir, "SelroLia.DOCs.CachingFileServer.exe");

        public static string ElasticsearchProgram =>
            Path.Combine(RepositoryRoot, "stubs", "Elasticsearch", "bin", Path.GetFileName(BinDir), "Elasticsearch.exe");

        private readonly SettingsFileScope _fileServerSettings;
        private readonly SettingsFileScope _cachingSettings;
        private string _programSettings;

        /// <summary>
        /// Runs the setup console on the sample with the given ports; full-text indexing points at
        /// fullTextServer, or is off without one.
        /// </summary>
        public FileServers(string fullTextServer = null)
        {
            _fileServerSettings = new SettingsFileScope("FileServerService.config", PathHelper.AppDataFolderType.Machine);
            _cachingSettings = new SettingsFileScope("CachingFileServerService.config", PathHelper.AppDataFolderType.Machine);
            FileServerPort = ConsoleProgram.GetFreePort();
            CachingFileServerPort = ConsoleProgram.GetFreePort();

            var settings = XDocument.Load(Path.Combine(RepositoryRoot, "070_ServerSetupConsole", "samples", "fileservers.xml"));
            var fileServer = settings.Root.Element("FileServerConfig");
            fileServer.SetAttributeValue("port", FileServerPort);
            fileServer.SetAttributeValue("fullTextSearchIndexingEnabled", fullTextServer != null);
            fileServer.Element("FullTextSearchConnectionSettings").SetAttributeValue("serverAddress", fullTextServer);
            foreach (var storage in fileServer.Element("Storages").Elements())
                storage.SetAttributeValue("path", StoragePath((string)storage.Attribute("name")));
            var caching = settings.Root.Element("CachingFileServerConfig");
            caching.SetAttributeValue("port", CachingFileServerPort);
            caching.Element("CachingStorage").SetAttributeValue("path", CachePath);

            string path = Path.Combine(Folder, "fileservers.xml");
            settings.Save(path);
            var (exitCode, output) = SetupConsole.Run(new[] { _fileServerSettings.FilePath }, path);
            Assert.True(exitCode == 0 && output.Contains("Setup finished successfully"), output);
        }

        public string Folder => _fileServerSettings.TempFolder;

        public int FileServerPort { get; }

        public int CachingFileServerPort { get; }

        public string CachePath => Path.Combine(Folder, "Cache");

        public string StoragePath(string storage) => Path.Combine(Folder, "FileServer", storage);

        public ConsoleProgram StartFileServer(IDictionary<string, string> environment = null) =>
            ConsoleProgram.Start(FileServerProgram, FileServerPort, Folder, environment: environment);

        public ConsoleProgram StartCachingFileServer(IDictionary<string, string> environment = null) =>
            ConsoleProgram.Start(CachingFileServerProgram, CachingFileServerPort, Folder, environment: environment);

        /// <summary>
        /// The file server program's settings for clients that sign in with Kerberos (the caching
        /// file server does): Kerberos on, with the service principal it answers for; put back on
        /// Dispose.
        /// </summary>
        public void UseKerberos(string servicePrincipal)
        {
            _programSettings = File.ReadAllText(FileServerProgram + ".config");
            var config = XDocument.Parse(_programSettings);
            var settings = config.Root.Element("appSettings");
            settings.Add(new XElement("add", new XAttribute("key", "Kerberos"), new XAttribute("value", "true")));
            settings.Add(new XElement("add", new XAttribute("key", "TargetNameForKerberos"), new XAttribute("value", servicePrincipal)));
            config.Save(FileServerProgram + ".config");
        }

        /// <summary>
        /// The Elasticsearch stand-in on a port of its own; its address.
        /// </summary>
        public static ConsoleProgram StartElasticsearch(string folder, out string address)
        {
            int port = ConsoleProgram.GetFreePort();
            address = "http://127.0.0.1:" + port;
            return ConsoleProgram.Start(ElasticsearchProgram, port, folder, port.ToString());
        }

        public void Dispose()
        {
            if (_programSettings != null)
                File.WriteAllText(FileServerProgram + ".config", _programSettings);
            _cachingSettings.Dispose();
            _fileServerSettings.Dispose();
        }
    }
}

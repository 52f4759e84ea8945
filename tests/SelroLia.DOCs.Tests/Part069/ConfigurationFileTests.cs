/*
 * Checks how ConfigurationFile.Load reads a setup description written to a temp file: products
 * with their flags and dependencies, references with their updates, and the ConfigurationInfo
 * attributes. The first test also round-trips the loaded object through DataContractSerializer.
 * Each test writes its body through Load, which wraps it in the accepted root element, and Dispose
 * deletes the file after each test, since xUnit makes a new instance per test. The other two tests
 * check that a forward dependency and a wrong root element make loading throw an Exception whose
 * message names the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.ServerSetup.Configuration;
using Xunit;

namespace SelroLia.DOCs.Tests.Part069
{
    // The setup description file (ServerSetup.conf) as ConfigurationFile.Load reads it.
    public class ConfigurationFileTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance gives each test its own file, so tests run in parallel never
        /// share one.
        /// </summary>
        readonly string _path = Path.Combine(Path.GetTempPath(), "ServerSetup." + Guid.NewGuid().ToString("N") + ".conf");

        /// <summary>
        /// Base comes before Docs because a dependency must name a product read earlier. Docs
        /// starts not included so that IncludeDependencies has something to change.
        /// </summary>
        const string Products =
            "<Configurations>" +
            "<Configuration><KeyName>Base</KeyName><Caption>Base</Caption><Included>true</Included><Required>true</Required></Configuration>" +
            "<Configuration><KeyName>Docs</KeyName><Caption>Documents</Caption><Included>false</Included>" +
            "<Dependencies><Dependency>Base</Dependency></Dependencies></Configuration>" +
            "</Configurations>";

        /// <summary>
        /// Wraps the body in the root element Load accepts; OtherRootElementIsRefused writes its
        /// file directly to avoid this wrapper.
        /// </summary>
        ConfigurationFile Load(string body)
        {
            File.WriteAllText(_path, "<SelroLiaDOCsServerSetup>" + body + "</SelroLiaDOCsServerSetup>");
            return ConfigurationFile.Load(_path);
        }

        public void Dispose() => File.Delete(_path);

        [Fact]
        public void LoadsProductsAndReferencesAndSavesThemBack()
        {
            // The first Update has no text and the second has None, so the two map to different
            // AppendModeOverride values below.
            var file = Load(Products +
                "<References>" +
                @"<Reference File='Refs\Docs.xml' Version='13.0.1.1' HasLoops='true'>" +
                "<Product>Docs</Product><Update Version='13.2.0.0' /><Update Version='13.1.0.0'>None</Update>" +
                "</Reference>" +
                "</References>" +
                "<ConfigurationInfo IsOverrideUserData='true' />");

            var base_ = file.Configurations.Single(c => c.KeyName == "Base");
            var docs = file.Configurations.Single(c => c.KeyName == "Docs");
            Assert.True(base_.Required);
            Assert.False(docs.Included);
            // A dependency is the product read before, not a copy.
            Assert.Same(base_, Assert.Single(docs.Dependencies));

            var reference = Assert.Single(file.References);
            // The backslash in the File attribute is compared with Path.Combine, so the loaded
            // name uses the platform's directory separator.
            Assert.Equal(Path.Combine("Refs", "Docs.xml"), reference.FileName);
            Assert.True(reference.HasLoops);
            // The highest Update version raises the reference's version.
            Assert.Equal("13.2.0.0", reference.Version);
            // An Update without text reads as AppendModeOverride.All and one with None as None,
            // kept in file order.
            Assert.Equal(new[] { AppendModeOverride.All, AppendModeOverride.None }, reference.ForceUpdate.Select(u => u.AppendOverride).ToArray());
            // Enumerating the reference yields its products, resolved to the same Configuration
            // objects held in file.Configurations.
            Assert.Same(docs, Assert.Single(reference));
            Assert.True(file.IsOverrideUserData);
            // ConfigurationInfo has no attribute for this flag, so it stays false.
            Assert.False(file.IsOverrideUserDefinedAccesses);

            // Including Docs pulls in its dependency, which shows as base_.Included turning true.
            docs.IncludeDependencies();
            Assert.True(base_.Included);

            // Saved as a data contract (as the setup settings keep it) and read back.
            var serializer = new DataContractSerializer(typeof(ConfigurationFile));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, file);
                // Rewinds the stream so ReadObject starts at the data WriteObject just wrote.
                stream.Position = 0;
                var copy = (ConfigurationFile)serializer.ReadObject(stream);

                Assert.Equal(new[] { "Base", "Docs" }, copy.Configurations.Select(c => c.KeyName));
                // The copy keeps the Included values set by IncludeDependencies, not the false
                // that Docs had in the file.
                Assert.All(copy.Configurations, c => Assert.True(c.Included));
                Assert.True(copy.IsOverrideUserData);
            }
        }

        [Fact]
        public void DependencyOnALaterProductFailsTheLoadNamingTheFile()
        {
            // Docs names Base before Base is declared, so loading fails. Assert.Throws requires
            // the exact type Exception, not a subclass.
            var error = Assert.Throws<Exception>(() => Load(
                "<Configurations>" +
                "<Configuration><KeyName>Docs</KeyName><Dependencies><Dependency>Base</Dependency></Dependencies></Configuration>" +
                "<Configuration><KeyName>Base</KeyName></Configuration>" +
                "</Configurations>"));

            Assert.Contains(_path, error.Message);
            Assert.Contains("Base", error.Message);
        }

        [Fact]
        public void OtherRootElementIsRefused()
        {
            // Writes the same products under another root element directly, so the Load helper's
            // wrapper is not added.
            File.WriteAllText(_path, "<ServerSetup>" + Products + "</ServerSetup>");

            var error = Assert.Throws<Exception>(() => ConfigurationFile.Load(_path));

            Assert.Contains(_path, error.Message);
        }
    }
}

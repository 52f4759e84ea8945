/*
 * Builds DDx exchange files in a per-test temporary folder and checks how the table structures
 * they hold are read into a DdxTablesInfo. Reference serializes one ParameterGroupCollection and
 * wraps it in a Reference element. ReadDdx puts references under the file root with a schema
 * version, writes the file and hands it to a StructureReader. Tests read one or two files into the
 * same tables object to check how groups merge by schema version. One test also round-trips the
 * result through save and load of two cache files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DdxTablesInfoReader.Commons.Extensions;
using DdxTablesInfoReader.Commons.Helpers;
using DdxTablesInfoReader.Commons.Readers.Files;
using DdxTablesInfoReader.Commons.Settings;
using DdxTablesInfoReader.Commons.Structure;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using Xunit;

namespace SelroLia.DOCs.Tests.Part002
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own folder from the
    /// constructor, and Dispose removes that folder afterwards.
    /// </summary>
    public class DdxTablesInfoReaderTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives the GUID as 32 hex digits without hyphens, so concurrent test
        /// instances never share a folder name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ddx-" + Guid.NewGuid().ToString("N"));

        public DdxTablesInfoReaderTests() => Directory.CreateDirectory(_folder);

        /// <summary>
        /// Recursive delete also removes the .ddx files and cache files the tests wrote there.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// The structure reader with the ParameterGroups deserializer that DdxReferencesStructureReader
        /// registers (its export serializer of 021 is not reachable yet).
        /// </summary>
        private sealed class StructureReader : DdxBaseReferencesStructureReader
        {
            /// <summary>
            /// Registration happens in the constructor so the reader is ready before any Process
            /// call.
            /// </summary>
            public StructureReader(DdxTablesInfoReaderSettings settings) : base(settings) => RegisterDeserializers();

            public override void RegisterDeserializers()
            {
                // One serializer is built once and captured by the lambda below, so every
                // registered value reuses it.
                var serializer = new XmlSerializer(typeof(ParameterGroupCollection));
                // Each value arrives as an XML string; it is turned into a stream and deserialized
                // back into a ParameterGroupCollection.
                Deserializers.RegisterDeserializer<ParameterGroupCollection>(value =>
                    serializer.Deserialize(StringsHelper.GenerateStreamFromString(value)));
            }
        }

        /// <summary>
        /// Every parameter is a nullable NVarChar. A fresh Guid is made on each call, so two calls
        /// with the same id still carry different GUIDs in their keys.
        /// </summary>
        private static ParameterInfo Parameter(int id, string fieldName, int length) =>
            new ParameterInfo { Key = new GuidKey(id, Guid.NewGuid()), FieldName = fieldName, ParameterType = ParameterTypeId.NVarChar, Length = length, Nullable = true };

        /// <summary>
        /// Writes a DDx exchange file whose one reference holds the structure of one table, and reads
        /// it into the tables info.
        /// </summary>
        private void ReadDdx(DdxTablesInfo tables, int schemaVersion, Guid groupGuid, params ParameterInfo[] parameters) =>
            ReadDdx(tables, schemaVersion, Reference(groupGuid, "Nomenclature", parameters));

        /// <summary>
        /// A reference of a DDx exchange file that holds the structure of one table.
        /// </summary>
        private static string Reference(Guid groupGuid, string tableName, params ParameterInfo[] parameters)
        {
            // The group carries s_PK and ParentObjectId as system parameters, and the tests expect
            // those two fields ahead of the given parameters, which is why they index parameters
            // from Fields[2].
            var groups = new ParameterGroupCollection
            {
                new ParameterGroup
                {
                    Key = new GuidKey(5, groupGuid),
                    GroupType = ParameterGroupType.Reference,
                    TableName = tableName,
                    Caption = tableName,
                    SystemParameters = new List<SystemFields> { SystemFields.s_PK, SystemFields.ParentObjectId },
                    Parameters = new ParameterInfoCollection(parameters),
                },
            };
            // OmitXmlDeclaration matters because this XML is embedded inside the Structure
            // element, and an XML declaration is allowed only at the very start of a document.
            var groupsXml = new StringBuilder();
            using (var writer = XmlWriter.Create(groupsXml, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new XmlSerializer(typeof(ParameterGroupCollection)).Serialize(writer, groups);
            return "<Reference><UniqueIdentifier>" + groupGuid + "</UniqueIdentifier><Structure>" + groupsXml + "</Structure></Reference>";
        }

        private void ReadDdx(DdxTablesInfo tables, int schemaVersion, params string[] references)
        {
            // A new file name on each call keeps a second read in the same test from overwriting
            // the first file.
            string ddxFile = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".ddx");
            // UTF8Encoding(false) writes no byte-order mark, so the bytes start with the
            // declaration that names utf-8.
            File.WriteAllText(ddxFile,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><SelroLiaDOCsDataExchangeFile><SchemaVersion>" + schemaVersion + "</SchemaVersion>" +
                "<References>" + string.Concat(references) + "</References></SelroLiaDOCsDataExchangeFile>",
                new UTF8Encoding(false));

            // A new reader is built for each file, and the stream is closed once Process returns.
            using (var stream = File.OpenRead(ddxFile))
                new StructureReader(new DdxTablesInfoReaderSettings()).Process(tables, stream);
        }

        [Fact]
        public void DdxStructureIsReadIntoTablesInfoAndComesBackFromBinaryAndXmlCaches()
        {
            var groupGuid = Guid.NewGuid();
            var tables = new DdxTablesInfo { Name = "test" };
            ReadDdx(tables, 13500, groupGuid, Parameter(7, "Designation", 255));

            // The same tables object is saved and loaded through each cache file in turn, and both
            // loads must pass identical checks.
            foreach (string cacheFile in new[] { "tables.cache.bin", "tables.xml" }.Select(name => Path.Combine(_folder, name)))
            {
                DdxTablesInfoSaveManager.SaveDdxTablesInfo(tables, cacheFile);
                DdxTablesInfo loaded = DdxTablesInfoLoadManager.LoadDdxTablesInfo(cacheFile);

                // The name is given in lower case with surrounding spaces, so the test expects the
                // lookup to still find "Nomenclature".
                var group = loaded.FindParameterGroup(" nomenclature ");
                Assert.NotNull(group);
                // The GUID lookup must return the very same instance as the name lookup, not an
                // equal copy.
                Assert.Same(group, loaded.FindParameterGroup(groupGuid));
                Assert.Equal(13500, group.SchemaVersion);
                Assert.Equal(new[] { "s_PK", "ParentObjectId", "Designation" }, group.Fields.Select(field => field.FieldName));

                // s_PK is expected as an identity, non-nullable field; ParentObjectId is expected
                // as BigInt with length 8, even though neither was given as a parameter.
                var pk = group.Fields[0];
                Assert.True(pk.Identity);
                Assert.False(pk.Nullable);
                Assert.Equal(ParameterTypeId.BigInt, group.Fields[1].ParameterType);
                Assert.Equal(8, group.Fields[1].Length);
                var designation = group.Fields[2];
                Assert.Equal(ParameterTypeId.NVarChar, designation.ParameterType);
                Assert.Equal(255, designation.Length);
                Assert.True(designation.Nullable);
                // The Id comes from the first argument of the parameter's GuidKey, here 7.
                Assert.Equal(7, designation.Id);
            }
        }

        [Fact]
        public void OlderDdxAddsMissingFieldsButDoesNotOverwriteFieldsReadFromANewerOne()
        {
            var groupGuid = Guid.NewGuid();
            var tables = new DdxTablesInfo { Name = "test" };
            // Order matters here: the newer file (13500) is read first, then the older one
            // (13000).
            ReadDdx(tables, 13500, groupGuid, Parameter(7, "Designation", 255));
            ReadDdx(tables, 13000, groupGuid, Parameter(7, "Designation", 100), Parameter(8, "Mass", 50));

            var group = tables.FindParameterGroup("Nomenclature");
            Assert.Equal(13500, group.SchemaVersion);
            // Mass exists only in the older file and is appended after the existing fields.
            // Designation appears in both and keeps the 255 length from the newer file rather than
            // the older 100.
            Assert.Equal(new[] { "s_PK", "ParentObjectId", "Designation", "Mass" }, group.Fields.Select(field => field.FieldName));
            Assert.Equal(255, group.Fields[2].Length);
            Assert.Equal(50, group.Fields[3].Length);
        }

        [Fact]
        public void NewerDdxReplacesTheGroupReadFromAnOlderOne()
        {
            var groupGuid = Guid.NewGuid();
            var tables = new DdxTablesInfo { Name = "test" };
            // This is the reverse order of the previous test: the older file first, then the newer
            // one with the same group GUID.
            ReadDdx(tables, 13000, groupGuid, Parameter(7, "Designation", 100));
            ReadDdx(tables, 13500, groupGuid, Parameter(7, "Designation", 255));

            var group = tables.FindParameterGroup("Nomenclature");
            // Assert.Single proves that the newer read replaced the group instead of adding a
            // second one.
            Assert.Same(group, Assert.Single(tables.ParameterGroups));
            Assert.Equal(13500, group.SchemaVersion);
            Assert.Equal(255, group.Fields[2].Length);
        }

        [Fact]
        public void EachReferenceOfADdxFileGivesItsOwnTable()
        {
            var tables = new DdxTablesInfo { Name = "test" };
            // Both references sit in one file with different GUIDs, and each becomes a separate
            // group in the order of the file.
            ReadDdx(tables, 13500, Reference(Guid.NewGuid(), "Nomenclature", Parameter(7, "Designation", 255)),
                Reference(Guid.NewGuid(), "Documents", Parameter(9, "Name", 100)));

            Assert.Equal(new[] { "Nomenclature", "Documents" }, tables.ParameterGroups.Select(group => group.TableName));
            // Fields[2] is the first non-system field, since s_PK and ParentObjectId come first.
            Assert.Equal("Name", tables.FindParameterGroup("Documents").Fields[2].FieldName);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.FileConversionModule.ConversionParameters;
using CadConversionModule = SelroLia.DOCs.FileConversionModule.SelroLiaCad.FileConversionModule;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;
using Xunit;

namespace SelroLia.DOCs.Tests.Part033
{
    /// <summary>
    /// The CAD module with documents handed over by a provider (the CAD stand-in's exporters write
    /// the names of the pages they were given).
    /// </summary>
    public class FileConversionModuleTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cadconv" + Guid.NewGuid().ToString("N"));
        private readonly Provider _provider = new Provider();
        private readonly CadConversionModule _module;

        public FileConversionModuleTests()
        {
            Directory.CreateDirectory(_folder);
            _module = new CadConversionModule(_provider);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private Document Drawing(string fileName)
        {
            var document = new Document(Path.Combine(_folder, fileName));
            document.Pages.Add(new Page("Sheet 1", PageType.Normal));
            document.Pages.Add(new Page("Spec", PageType.Normal));
            document.Pages.Add(new Page("Sheet notes", PageType.Text));
            document.Pages.Add(new Page("Sheet 2", PageType.Normal));
            _provider.Documents[document.FileName] = document;
            return document;
        }

        private static string[] Pages(string exportedFile) => File.ReadAllLines(exportedFile).Skip(1).ToArray();

        // Pages of the chosen types whose names contain one of the NamePage fragments go to
        // separate files: the first keeps the name, later ones get _1, _2.
        [Fact]
        public void ExportsChosenPagesToNumberedFiles()
        {
            var document = Drawing("part.grb");
            var parameters = new List<ConversionParameter>
            {
                new ConversionParameter("Обычные страницы", "NORMALPAGE", true),
                new ConversionParameter("NamePage", "name_page", "Sheet, Title"),
            };

            var files = _module.Convert(document.FileName, ".PDF", _folder, null, parameters).ToList();

            Assert.Equal(new[] { Path.Combine(_folder, "part.pdf"), Path.Combine(_folder, "part_1.pdf") }, files);
            Assert.Equal(new[] { "Sheet 1" }, Pages(files[0]));
            Assert.Equal(new[] { "Sheet 2" }, Pages(files[1]));
            Assert.True(document.IsClosed);
        }

        // SaveAllInOneFile joins the pages into one PDF; a raster image holds one page, so images
        // stay one file a page.
        [Fact]
        public void SaveAllInOneFileJoinsPagesExceptForImages()
        {
            var document = Drawing("part.grb");
            var parameters = new List<ConversionParameter>
            {
                new ConversionParameter("NormalPage", "", true),
                new ConversionParameter("SaveAllInOneFile", "", true),
            };

            var pdf = _module.Convert(document.FileName, "pdf", _folder, "joined", parameters);
            var png = _module.Convert(Drawing("part.grb").FileName, "png", _folder, "page", parameters);

            Assert.Equal(new[] { "Sheet 1", "Spec", "Sheet 2" }, Pages(pdf.Single()));
            Assert.Equal(3, png.Count);
        }

        // Characters not allowed in a file name are replaced by ReplaceChar.
        [Fact]
        public void InvalidFileNameCharactersAreReplaced()
        {
            var document = Drawing("part.grb");
            var parameters = new List<ConversionParameter>
            {
                new ConversionParameter("NormalPage", "", true),
                new ConversionParameter("ReplaceChar", "", "-"),
            };

            var files = _module.Convert(document.FileName, "dxf", _folder, "A/B\0C", parameters);

            Assert.Equal(Path.Combine(_folder, "A-B-C.dxf"), files.First());
        }

        // A 3D export of a document without bodies fails and still closes the document.
        [Fact]
        public void ThreeDimensionalExportNeedsBodies()
        {
            var empty = Drawing("empty.grb");
            var model = Drawing("model.grb");
            model.Bodies.Add(new Body());

            Assert.Throws<InvalidOperationException>(() => _module.Convert(empty.FileName, "step", _folder, null, new List<ConversionParameter>()));
            var files = _module.Convert(model.FileName, "stp", _folder, null, new List<ConversionParameter>());

            Assert.True(empty.IsClosed);
            Assert.Equal(Path.Combine(_folder, "model.stp"), files.Single());
        }

        // grb asked for grb is written anew by the representation generator (not imported); a
        // prototype file is taken only for imports, and unknown formats are refused.
        [Fact]
        public void ChoosesConverterByFormatAndSource()
        {
            var model = Drawing("model.grb");
            var output = Path.Combine(_folder, "out");
            Directory.CreateDirectory(output);

            var files = _module.Convert(model.FileName, "grb", output, null, new List<ConversionParameter>());

            Assert.Equal("ExportToGRB", File.ReadLines(files.Single()).First());
            Assert.True(_module.CanConvert("model.step", "GRB", "prototype.grb"));
            Assert.False(_module.CanConvert("model.grb", "pdf", "prototype.grb"));
            Assert.Throws<NotSupportedException>(() => _module.Convert(model.FileName, "pdf", _folder, null, new List<ConversionParameter>(), "prototype.grb"));
            Assert.False(_module.CanConvert("model.grb", "xyz"));
            Assert.Throws<InvalidOperationException>(() => _module.Convert(model.FileName, "xyz", _folder, null, new List<ConversionParameter>()));
        }

        private class Provider : ICadDocumentProvider
        {
            public Dictionary<string, Document> Documents { get; } = new Dictionary<string, Document>();

            public Document GetDocument(string fileName, bool visible, bool readOnly) =>
                Documents.TryGetValue(fileName, out var document) ? document : null;

            public void DocumentClose(Document document) => document.Close();
        }
    }
}
